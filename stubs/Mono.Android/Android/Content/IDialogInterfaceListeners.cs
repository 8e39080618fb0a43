// Stand-in for the Android host (Mono.Android): the listener interfaces of IDialogInterface
// (IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener, IDialogInterfaceOnClickListener).
using Android.Runtime;

namespace Android.Content
{
    public partial interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public partial interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }
}
