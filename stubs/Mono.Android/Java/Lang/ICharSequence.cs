// Stand-in for the Android host (Mono.Android): Java.Lang.ICharSequence, readable text (a Java String among others).
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/CharSequence")]
    public partial interface ICharSequence : IJavaObject
    {
        char CharAt(int index);

        int Length();

        string ToString();
    }
}
