// Stand-in for the Android host (Mono.Android): Android.Text.IEditable, the editable text of an editor.
namespace Android.Text
{
    public partial interface IEditable
    {
        int Length();

        char CharAt(int index);

        IEditable Append(string text);

        IEditable Replace(int start, int end, string text);

        void Clear();

        string ToString();
    }

    /// <summary>A plain editable string (Android.Text.SpannableStringBuilder).</summary>
    public partial class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly System.Text.StringBuilder text;

        public SpannableStringBuilder() : this(string.Empty)
        {
        }

        public SpannableStringBuilder(string text)
        {
            // A null text gives an empty builder in this stub, unlike Android, whose constructor
            // throws on null.
            this.text = new System.Text.StringBuilder(text ?? string.Empty);
        }

        public int Length() => text.Length;

        public char CharAt(int index) => text[index];

        public IEditable Append(string s)
        {
            text.Append(s);
            return this;
        }

        public IEditable Replace(int start, int end, string s)
        {
            // A null s inserts nothing in this stub, unlike Android's replace, which throws on
            // null.
            text.Remove(start, end - start).Insert(start, s ?? string.Empty);
            return this;
        }

        public void Clear() => text.Clear();

        public override string ToString() => text.ToString();
    }
}
