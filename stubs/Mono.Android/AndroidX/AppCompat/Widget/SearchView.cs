// Stand-in for the Android host (AndroidX.AppCompat): AndroidX.AppCompat.Widget.SearchView: keeps the query;
// SetQuery raises QueryTextChange (and QueryTextSubmit when submitting), as typing does on a device.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.AppCompat.Widget
{
    public partial class SearchView : LinearLayoutCompat
    {
        private string query = string.Empty;
        private IOnQueryTextListener queryTextListener;

        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected SearchView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<CloseEventArgs> Close;

        public virtual string Query => query;

        public virtual string QueryHint { get; set; }

        public virtual bool Iconified { get; set; } = true;

        public virtual bool SubmitButtonEnabled { get; set; }

        public virtual int MaxWidth { get; set; }

        public virtual void SetIconifiedByDefault(bool iconified)
        {
            Iconified = iconified;
        }

        public virtual void SetOnQueryTextListener(IOnQueryTextListener listener)
        {
            queryTextListener = listener;
        }

        /// <summary>Sets the query text (raising QueryTextChange when it changes) and, when submit is true, submits it.</summary>
        public virtual void SetQuery(string newQuery, bool submit)
        {
            newQuery ??= string.Empty;
            if (!string.Equals(newQuery, query, StringComparison.Ordinal))
            {
                query = newQuery;
                bool handled = queryTextListener != null && queryTextListener.OnQueryTextChange(newQuery);
                if (!handled)
                {
                    QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, newQuery));
                }
            }

            // Submits even an empty query here, while AndroidX's setQuery submits only when the
            // new query is not empty.
            if (submit)
            {
                Submit();
            }
        }

        /// <summary>The keyboard's search key: submits the query. Returns whether a handler handled it.</summary>
        public virtual bool Submit()
        {
            if (queryTextListener != null && queryTextListener.OnQueryTextSubmit(query))
            {
                return true;
            }

            if (QueryTextSubmit != null)
            {
                var args = new QueryTextSubmitEventArgs(false, query);
                QueryTextSubmit(this, args);
                return args.Handled;
            }

            return false;
        }

        /// <summary>The close (x) button: clears the query and iconifies, unless a handler stops it.</summary>
        public virtual void PerformClose()
        {
            // Here the Close handler is asked and the view iconified even when text is present,
            // whereas AndroidX's close button first only clears non-empty text and consults the
            // close listener once the query is empty.
            var args = new CloseEventArgs(false);
            Close?.Invoke(this, args);
            if (!args.Handled)
            {
                SetQuery(string.Empty, false);
                Iconified = true;
            }
        }

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);

            bool OnQueryTextSubmit(string query);
        }

        public partial class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public partial class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }

        public partial class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }
}
