// Stand-in for the Android host (Mono.Android): Android.Views.KeyEvent, a key press (action and key code).
namespace Android.Views
{
    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public virtual KeyEventActions Action { get; }
        public virtual Keycode KeyCode { get; }
        public virtual int RepeatCount { get; set; }
        public virtual MetaKeyStates MetaState { get; set; }
        public virtual bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;

        /// <summary>The character the key produces, or 0.</summary>
        public virtual int UnicodeChar
        {
            get
            {
                // Unlike Android's key character map, only digits, letters and five other keys map
                // here; Shift changes letters only, so Shift+1 gives '1', not '!'.
                if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9)
                {
                    return '0' + (KeyCode - Keycode.Num0);
                }

                if (KeyCode >= Keycode.A && KeyCode <= Keycode.A + 25)
                {
                    return (IsShiftPressed ? 'A' : 'a') + (KeyCode - Keycode.A);
                }

                switch (KeyCode)
                {
                    case Keycode.Space: return ' ';
                    case Keycode.Period: return '.';
                    case Keycode.Comma: return ',';
                    case Keycode.Minus: return '-';
                    case Keycode.Enter: return '\n';
                    default: return 0;
                }
            }
        }
    }
}
