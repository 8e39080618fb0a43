// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.DialogFragment, a fragment shown in a Dialog.
// Show adds it (no container) with the tag; its view becomes the dialog's content; the dialog is shown on start
// (and so recorded in Dialog.ShownDialogs). Cancelling/dismissing the dialog calls OnCancel/OnDismiss and removes
// the fragment.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    [Register("androidx/fragment/app/DialogFragment", DoNotGenerateAcw = true)]
    public partial class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public const int StyleNormal = 0;
        public const int StyleNoTitle = 1;
        public const int StyleNoFrame = 2;
        public const int StyleNoInput = 3;

        private bool dismissed = true;
        private bool shownByMe;
        private bool viewDestroyed;

        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        /// <summary>
        /// Setting this after the dialog exists does not reach the dialog in this stub, whereas
        /// AndroidX's setCancelable also updates the current dialog.
        /// </summary>
        public virtual bool Cancelable { get; set; } = true;

        public virtual bool ShowsDialog { get; set; } = true;

        public int Style { get; private set; } = StyleNormal;

        public virtual int Theme { get; private set; }

        public virtual void SetStyle(int style, int theme)
        {
            // This stub only records the style, whereas AndroidX also switches the theme to
            // Theme_Panel for StyleNoFrame and StyleNoInput and applies the style to the dialog
            // window.
            Style = style;
            if (theme != 0)
            {
                Theme = theme;
            }
        }

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            shownByMe = true;
            var transaction = manager.BeginTransaction();
            transaction.Add(this, tag);
            transaction.Commit();
        }

        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            shownByMe = true;
            transaction.Add(this, tag);
            return transaction.Commit();
        }

        public virtual void ShowNow(FragmentManager manager, string tag)
        {
            dismissed = false;
            shownByMe = true;
            var transaction = manager.BeginTransaction();
            transaction.Add(this, tag);
            transaction.CommitNow();
        }

        public virtual void Dismiss()
        {
            DismissInternal(false);
        }

        public virtual void DismissAllowingStateLoss()
        {
            DismissInternal(true);
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new Dialog(Activity, Theme);
        }

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed)
            {
                DismissInternal(true, true);
            }
        }

        private void DismissInternal(bool allowStateLoss, bool fromOnDismiss = false)
        {
            if (dismissed)
            {
                return;
            }

            dismissed = true;
            shownByMe = false;
            if (Dialog != null && !fromOnDismiss)
            {
                Dialog.DismissEvent -= DialogDismissed;
                Dialog.Dismiss();
                Dialog.DismissEvent += DialogDismissed;
            }

            viewDestroyed = true;
            // The back stack is not consulted here, whereas AndroidX pops the entry made by a Show
            // whose transaction was added to the back stack.
            var manager = FragmentManager;
            if (manager != null)
            {
                var transaction = manager.BeginTransaction();
                transaction.Remove(this);
                if (allowStateLoss)
                {
                    transaction.CommitAllowingStateLoss();
                }
                else
                {
                    transaction.Commit();
                }
            }
        }

        private void DialogCancelled(object sender, EventArgs e)
        {
            OnCancel(Dialog);
        }

        private void DialogDismissed(object sender, EventArgs e)
        {
            OnDismiss(Dialog);
        }

        internal override bool PlacesViewInContainer => !ShowsDialog;

        internal override void PerformAttach(FragmentActivity activity)
        {
            base.PerformAttach(activity);
            if (!shownByMe)
            {
                dismissed = false;
            }
        }

        internal override void PerformCreate()
        {
            ShowsDialog = Id == 0;
            base.PerformCreate();
        }

        internal override void PerformCreateView(ViewGroup container)
        {
            viewDestroyed = false;
            if (ShowsDialog)
            {
                Dialog = OnCreateDialog(null);
                if (Dialog != null)
                {
                    Dialog.SetCancelable(Cancelable);
                    Dialog.CancelEvent += DialogCancelled;
                    Dialog.DismissEvent += DialogDismissed;
                }
            }

            base.PerformCreateView(container);
            if (Dialog != null && View != null)
            {
                Dialog.SetContentView(View);
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog != null && ShowsDialog && !dismissed)
            {
                viewDestroyed = false;
                Dialog.Show();
            }
        }

        public override void OnStop()
        {
            // The dialog stays visible while stopped in this stub, whereas AndroidX hides it in
            // onStop.
            base.OnStop();
        }

        internal override void PerformDestroyView()
        {
            base.PerformDestroyView();
            if (Dialog != null)
            {
                viewDestroyed = true;
                Dialog.CancelEvent -= DialogCancelled;
                Dialog.DismissEvent -= DialogDismissed;
                Dialog.Dismiss();
                Dialog = null;
            }
        }
    }
}
