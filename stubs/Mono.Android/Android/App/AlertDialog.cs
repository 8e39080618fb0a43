// Stand-in for the Android host (Mono.Android): Android.App.AlertDialog (and its Builder): a dialog with a title,
// a message or a list of items, and up to three buttons. Pressing a button (PressButton, or PerformClick on
// GetButton(which)) runs its handler and dismisses the dialog, unless the app attached its own Click handler to the
// button, which then replaces that behaviour as on a device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class AlertDialog : Dialog
    {
        private readonly SortedDictionary<int, ButtonInfo> buttons = new SortedDictionary<int, ButtonInfo>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
        private string message;
        private string[] items;
        private EventHandler<DialogClickEventArgs> itemsHandler;
        private View customView;

        protected internal AlertDialog(Context context)
            : base(context)
        {
        }

        protected internal AlertDialog(Context context, int themeResId)
            : base(context, themeResId)
        {
        }

        protected internal AlertDialog(Context context, bool cancelable, EventHandler cancelHandler)
            : base(context)
        {
            SetCancelable(cancelable);
            if (cancelHandler != null)
            {
                CancelEvent += cancelHandler;
            }
        }

        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override string MessageText => message;

        public override IReadOnlyList<string> ButtonTexts => buttons.Values.Select(b => b.Text).ToArray();

        public override IReadOnlyList<string> ItemTexts => items ?? (IReadOnlyList<string>)Array.Empty<string>();

        /// <summary>The view set with SetView (Builder.SetView), or null.</summary>
        public View CustomView => customView;

        public virtual void SetMessage(string message)
        {
            this.message = message;
        }

        public virtual void SetView(View view)
        {
            customView = view;
            SetContentView(view);
        }

        /// <summary>
        /// Does nothing with the resource id in this stub, whereas on Android it sets the dialog's
        /// icon.
        /// </summary>
        public virtual void SetIcon(int resId)
        {
        }

        public virtual void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[whichButton] = new ButtonInfo(whichButton, text, handler);
        }

        public virtual void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Positive, text, handler);
        }

        public virtual void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Negative, text, handler);
        }

        public virtual void SetButton3(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Neutral, text, handler);
        }

        internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            this.items = items;
            itemsHandler = handler;
        }

        /// <summary>The button widget (null when the dialog has no such button or is not yet shown).</summary>
        public virtual Button GetButton(int whichButton)
        {
            if (!buttons.TryGetValue(whichButton, out var info))
            {
                return null;
            }

            // This stub makes the widget on first request, whether or not the dialog has been
            // shown, whereas Android gives null until the dialog has been created.
            if (info.Widget == null)
            {
                info.Widget = new DialogButton(Context, this, info);
            }

            return info.Widget;
        }

        public override bool PressButton(string text)
        {
            var info = buttons.Values.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            return info != null && PressButton(info.Which);
        }

        public override bool PressButton(int whichButton)
        {
            var button = GetButton(whichButton);
            if (button == null || !IsShowing)
            {
                return false;
            }

            button.PerformClick();
            return true;
        }

        public override bool ChooseItem(int index)
        {
            if (items == null || index < 0 || index >= items.Length || !IsShowing)
            {
                return false;
            }

            itemsHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
            return true;
        }

        private void RunDefault(ButtonInfo info)
        {
            info.Handler?.Invoke(this, new DialogClickEventArgs(info.Which));
            Dismiss();
        }

        private sealed class ButtonInfo
        {
            public ButtonInfo(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                Which = which;
                Text = text;
                Handler = handler;
            }

            public int Which { get; }

            public string Text { get; }

            public EventHandler<DialogClickEventArgs> Handler { get; }

            public Button Widget { get; set; }
        }

        private sealed class DialogButton : Button
        {
            private readonly AlertDialog dialog;
            private readonly ButtonInfo info;

            public DialogButton(Context context, AlertDialog dialog, ButtonInfo info)
                : base(context)
            {
                this.dialog = dialog;
                this.info = info;
                Text = info.Text;
            }

            public override bool PerformClick()
            {
                // A click listener/handler the app set replaces the dialog's own (handler + dismiss).
                if (!base.PerformClick())
                {
                    dialog.RunDefault(info);
                }

                return true;
            }
        }

        public partial class Builder : Java.Lang.Object
        {
            private string title;
            private string message;
            private bool cancelable = true;
            private View view;
            private int viewLayoutResId;
            private string[] items;
            private EventHandler<DialogClickEventArgs> itemsHandler;
            private readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
            private EventHandler cancelHandler;
            private EventHandler dismissHandler;

            public Builder(Context context)
                : this(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
            {
                Context = context;
                ThemeResId = themeResId;
            }

            public Context Context { get; }

            public int ThemeResId { get; }

            public virtual Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public virtual Builder SetTitle(int titleId)
            {
                return SetTitle(Context?.Resources.GetString(titleId));
            }

            public virtual Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public virtual Builder SetMessage(int messageId)
            {
                return SetMessage(Context?.Resources.GetString(messageId));
            }

            public virtual Builder SetIcon(int iconId)
            {
                // The icon id is dropped in this stub, unlike Android's Builder, which shows that
                // icon on the dialog it creates.
                return this;
            }

            public virtual Builder SetCancelable(bool cancelable)
            {
                this.cancelable = cancelable;
                return this;
            }

            public virtual Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public virtual Builder SetView(int layoutResId)
            {
                viewLayoutResId = layoutResId;
                return this;
            }

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Positive, text, handler);
            }

            public virtual Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Positive, Context?.Resources.GetString(textId), handler);
            }

            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Negative, text, handler);
            }

            public virtual Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Negative, Context?.Resources.GetString(textId), handler);
            }

            public virtual Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Neutral, text, handler);
            }

            public virtual Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return AddButton(DialogButtonType.Neutral, Context?.Resources.GetString(textId), handler);
            }

            public virtual Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                this.items = items;
                itemsHandler = handler;
                return this;
            }

            public virtual Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener)
            {
                cancelHandler = listener == null ? null : new EventHandler((s, e) => listener.OnCancel(s as IDialogInterface));
                return this;
            }

            public virtual Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
            {
                dismissHandler = listener == null ? null : new EventHandler((s, e) => listener.OnDismiss(s as IDialogInterface));
                return this;
            }

            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, ThemeResId);
                dialog.TitleText = title;
                dialog.SetMessage(message);
                dialog.SetCancelable(cancelable);
                foreach (var b in buttons)
                {
                    dialog.SetButton(b.Item1, b.Item2, b.Item3);
                }

                if (items != null)
                {
                    dialog.SetItems(items, itemsHandler);
                }

                if (view != null)
                {
                    dialog.SetView(view);
                }
                else if (viewLayoutResId != 0)
                {
                    dialog.SetView(LayoutInflater.From(Context).Inflate(viewLayoutResId, null, false));
                }

                if (cancelHandler != null)
                {
                    dialog.CancelEvent += cancelHandler;
                }

                if (dismissHandler != null)
                {
                    dialog.DismissEvent += dismissHandler;
                }

                return dialog;
            }

            public virtual AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.Item1 == (int)which);
                buttons.Add(Tuple.Create((int)which, text, handler));
                return this;
            }
        }
    }
}
