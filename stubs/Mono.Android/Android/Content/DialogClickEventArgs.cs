// Stand-in for the Android host (Mono.Android): Android.Content.DialogClickEventArgs, a dialog button/item click.
using System;

namespace Android.Content
{
    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        /// <summary>The button (DialogButtonType value) or the index of the list item clicked.</summary>
        public int Which { get; }
    }
}
