// Stand-in for the Android host (Mono.Android): enums of Android.Views.InputMethods.
using System;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
        ImeMaskAction = 255,
    }

    /// <summary>
    /// Only three of Android's editor IME flags are defined in this stub.
    /// </summary>
    [Flags]
    public enum ImeFlags
    {
        NoFullscreen = 33554432,
        NoExtractUi = 268435456,
        NoEnterAction = 1073741824,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }
}
