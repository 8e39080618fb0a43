// Stand-in for the Android host (Mono.Android): Android.App.Dialog, a window over the activity.
// Every shown dialog is recorded in Dialog.ShownDialogs (oldest first) until dismissed, so the host/tests can read
// it (TitleText, MessageText, ButtonTexts, ItemTexts, content view) and act on it (PressButton, ChooseItem, Cancel).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> Shown = new List<Dialog>();

        private Window window;
        private bool created;

        public Dialog(Context context)
            : this(context, 0)
        {
        }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            ThemeResId = themeResId;
        }

        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The dialogs showing now, oldest first.</summary>
        public static IReadOnlyList<Dialog> ShownDialogs
        {
            get { lock (Shown) { return Shown.ToArray(); } }
        }

        /// <summary>The dialog shown last that is still showing, or null.</summary>
        public static Dialog TopDialog
        {
            get { lock (Shown) { return Shown.Count == 0 ? null : Shown[Shown.Count - 1]; } }
        }

        /// <summary>Raised when a dialog is shown or dismissed (sender: the dialog).</summary>
        public static event EventHandler ShownDialogsChanged;

        public Context Context { get; }

        public int ThemeResId { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        /// <summary>The title set with SetTitle, or null.</summary>
        public virtual string TitleText { get; protected set; }

        /// <summary>The message of the dialog (alert dialogs), or null.</summary>
        public virtual string MessageText => null;

        /// <summary>The texts of the dialog's buttons (alert dialogs), in positive/negative/neutral order.</summary>
        public virtual IReadOnlyList<string> ButtonTexts => Array.Empty<string>();

        /// <summary>The list items of the dialog (alert dialogs with SetItems), or none.</summary>
        public virtual IReadOnlyList<string> ItemTexts => Array.Empty<string>();

        public virtual View ContentView { get; private set; }

        public virtual Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(Context);
                    var decor = new Android.Widget.FrameLayout(Context) { Id = Android.Resource.Id.Content };
                    window.DecorView = decor;
                }

                return window;
            }
        }

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public virtual View CurrentFocus => Window.CurrentFocus;

        public event EventHandler CancelEvent;

        public event EventHandler DismissEvent;

        public event EventHandler ShowEvent;

        public event EventHandler<DialogKeyEventArgs> KeyPress;

        public virtual void SetTitle(string title)
        {
            TitleText = title;
        }

        public virtual void SetTitle(int titleId)
        {
            TitleText = Context?.Resources.GetString(titleId);
        }

        public virtual void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public virtual void SetCanceledOnTouchOutside(bool cancel)
        {
            if (cancel)
            {
                Cancelable = true;
            }

            CanceledOnTouchOutside = cancel;
        }

        public virtual void SetContentView(View view)
        {
            ContentView = view;
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            if (view != null)
            {
                if (view.Parent is ViewGroup oldParent)
                {
                    oldParent.RemoveView(view);
                }

                decor.AddView(view);
            }
        }

        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null, false));
        }

        public virtual View FindViewById(int id)
        {
            return Window.DecorView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView?.FindViewById<T>(id);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void Create()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }

            Create();
            OnStart();
            IsShowing = true;
            lock (Shown)
            {
                Shown.Add(this);
            }

            ShowEvent?.Invoke(this, EventArgs.Empty);
            ShownDialogsChanged?.Invoke(this, EventArgs.Empty);
            Application.Host.DialogShown(this);
        }

        public virtual void Hide()
        {
            Dismiss();
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }

            IsShowing = false;
            lock (Shown)
            {
                Shown.Remove(this);
            }

            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            ShownDialogsChanged?.Invoke(this, EventArgs.Empty);
            Application.Host.DialogDismissed(this);
        }

        public virtual void Cancel()
        {
            if (!IsShowing)
            {
                return;
            }

            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>The back key on the dialog: cancels it when cancelable (true when it did).</summary>
        public virtual bool PerformBack()
        {
            if (Cancelable)
            {
                Cancel();
                return true;
            }

            return false;
        }

        /// <summary>Presses the button with this text (case-insensitive); false when there is none.</summary>
        public virtual bool PressButton(string text)
        {
            return false;
        }

        /// <summary>Presses the button DialogButtonType value (-1 positive, -2 negative, -3 neutral).</summary>
        public virtual bool PressButton(int whichButton)
        {
            return false;
        }

        /// <summary>Chooses the list item at the index; false when there is none.</summary>
        public virtual bool ChooseItem(int index)
        {
            return false;
        }

        public partial class DialogKeyEventArgs : EventArgs
        {
            public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }
    }
}
