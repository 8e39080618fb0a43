// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.DialogPreference, an entry whose tap opens
// a dialog titled with its title to pick or type the new value.
using Android.App;
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public abstract partial class DialogPreference : Preference
    {
        protected DialogPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected override void OnClick()
        {
            var builder = new AlertDialog.Builder(Context).SetTitle(Title);
            OnPrepareDialogBuilder(builder);
            builder.Show();
        }

        protected abstract void OnPrepareDialogBuilder(AlertDialog.Builder builder);
    }
}
