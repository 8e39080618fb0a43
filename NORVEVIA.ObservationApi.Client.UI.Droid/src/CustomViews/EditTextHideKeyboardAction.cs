/*
 * An EditText that lets a caller intercept the Back key before the input method sees it: if the
 * handler is set and returns true, the key is consumed.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

public class EditTextHideKeyboardAction : EditText
{
    public HideKeyboardDelegate OnHideKeyboardAction { get; set; }

    public EditTextHideKeyboardAction(Context context) : base(context)
    {
    }
    protected EditTextHideKeyboardAction(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public EditTextHideKeyboardAction(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }
    public EditTextHideKeyboardAction(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
    }

    public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
    {
        // The action is not checked, so a Back press can call the handler for both the down and
        // the up event.
        if (OnHideKeyboardAction != null && e.KeyCode == Keycode.Back && OnHideKeyboardAction())
            return true;

        return base.OnKeyPreIme(keyCode, e);
    }

    public delegate bool HideKeyboardDelegate();
}
