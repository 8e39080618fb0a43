// Stand-in for the Android host (Mono.Android): Android.Content.IntentFilter, the actions a receiver takes.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/IntentFilter", DoNotGenerateAcw = true)]
    public partial class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            // Duplicates are added again in this stub; Android's AddAction skips an action the
            // filter already has.
            _actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return _actions.Contains(action);
        }
    }
}
