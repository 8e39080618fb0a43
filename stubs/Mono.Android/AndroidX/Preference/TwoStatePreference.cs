// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.TwoStatePreference, an entry that is on or
// off; a tap offers the other state to the change listener and takes it (persisting it) when the listener agrees.
using Android.Content;
using Android.Util;

namespace AndroidX.Preference
{
    public abstract partial class TwoStatePreference : Preference
    {
        private bool _checked;

        protected TwoStatePreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                PersistBoolean(value);
                NotifyChanged();
            }
        }

        protected override void OnClick()
        {
            var newValue = !Checked;
            if (CallChangeListener(newValue))
            {
                Checked = newValue;
            }
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
            Checked = GetPersistedBoolean(defaultValue != null && (bool)defaultValue);
        }
    }
}
