// Stand-in for the Android host (AndroidX.Preference): AndroidX.Preference.EditTextPreference, a text entry. Its
// dialog holds a text field with the current text; OK offers the typed text to the change listener.
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace AndroidX.Preference
{
    public partial class EditTextPreference : DialogPreference
    {
        private string _text;

        public EditTextPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                // Unlike AndroidX, whose setter also tells dependent preferences when the text
                // turns empty or non-empty, this stub only stores the text, persists it and
                // refreshes the entry.
                _text = value;
                PersistString(value);
                NotifyChanged();
            }
        }

        protected override void OnPrepareDialogBuilder(AlertDialog.Builder builder)
        {
            var field = new EditText(Context) { Text = Text };
            builder.SetView(field)
                .SetPositiveButton("OK", (sender, e) =>
                {
                    var value = field.Text;
                    if (CallChangeListener(value))
                    {
                        Text = value;
                    }
                })
                .SetNegativeButton("Cancel", null);
        }

        protected override void OnSetInitialValue(Java.Lang.Object defaultValue)
        {
            Text = GetPersistedString((string)defaultValue);
        }

        /// <summary>app:useSimpleSummaryProvider: the text, or "Not set" while there is none.</summary>
        public sealed class SimpleSummaryProvider : Java.Lang.Object, ISummaryProvider
        {
            private static SimpleSummaryProvider _instance;

            private SimpleSummaryProvider()
            {
            }

            public static SimpleSummaryProvider Instance => _instance ?? (_instance = new SimpleSummaryProvider());

            public string ProvideSummary(Preference preference)
            {
                var text = ((EditTextPreference)preference).Text;
                return string.IsNullOrEmpty(text) ? "Not set" : text;
            }
        }
    }
}
