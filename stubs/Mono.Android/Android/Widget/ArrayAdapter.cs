// Stand-in for the Android host (Mono.Android): Android.Widget.ArrayAdapter and ArrayAdapter<T>: rows made from a
// layout resource whose TextView shows the item's ToString(), as Android does.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public partial class ArrayAdapter : BaseAdapter, IFilterable
    {
        private readonly int resource;
        private readonly int textViewResourceId;
        private readonly System.Collections.IList objects;
        private Filter filter;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) : this(context, resource, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
        {
            Context = context;
            this.resource = resource;
            this.textViewResourceId = textViewResourceId;
            this.objects = objects ?? new List<object>();
        }

        public virtual Context Context { get; }

        public virtual int DropDownViewResource { get; private set; }

        /// <summary>
        /// NotifyOnChange stays false here until it is set again. Android's ArrayAdapter sets it
        /// back to true each time NotifyDataSetChanged runs.
        /// </summary>
        public virtual bool NotifyOnChange { get; set; } = true;

        /// <summary>The items (the list given to the constructor).</summary>
        protected System.Collections.IList Objects => objects;

        public override int Count => objects.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            object item = objects[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Java.Lang.String(item.ToString()));
        }

        public override long GetItemId(int position) => position;

        public virtual void SetDropDownViewResource(int resource)
        {
            DropDownViewResource = resource;
        }

        public virtual void Clear()
        {
            objects.Clear();
            Changed();
        }

        public virtual void Sort(System.Collections.IComparer comparer)
        {
            var copy = new List<object>();
            foreach (var o in objects)
            {
                copy.Add(o);
            }

            copy.Sort((a, b) => comparer.Compare(a, b));
            objects.Clear();
            foreach (var o in copy)
            {
                objects.Add(o);
            }

            Changed();
        }

        protected void Changed()
        {
            if (NotifyOnChange)
            {
                NotifyDataSetChanged();
            }
        }

        /// <summary>The text a row shows for an item.</summary>
        protected virtual string ItemText(int position) => objects[position]?.ToString();

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return CreateViewFromResource(position, convertView, parent, resource);
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            return CreateViewFromResource(position, convertView, parent, DropDownViewResource != 0 ? DropDownViewResource : resource);
        }

        private View CreateViewFromResource(int position, View convertView, ViewGroup parent, int layout)
        {
            View view = convertView ?? LayoutInflater.From(Context).Inflate(layout, parent, false);
            // If no text view id is given and the row is not itself a TextView, this stub uses the
            // first TextView nested inside the row. Android's ArrayAdapter throws in that case.
            TextView text = textViewResourceId == 0 ? view as TextView ?? FindFirstTextView(view) : view.FindViewById<TextView>(textViewResourceId);
            if (text != null)
            {
                text.Text = ItemText(position);
            }

            return view;
        }

        private static TextView FindFirstTextView(View view)
        {
            if (view is TextView t)
            {
                return t;
            }

            if (view is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var found = FindFirstTextView(g.GetChildAt(i));
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        public virtual Filter Filter => filter ??= new ArrayFilter(this);

        /// <summary>The default filter: keeps the items whose text starts with the constraint (case-insensitive).</summary>
        private sealed class ArrayFilter : Filter
        {
            private readonly ArrayAdapter adapter;
            private List<object> original;

            public ArrayFilter(ArrayAdapter adapter)
            {
                this.adapter = adapter;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                if (original == null)
                {
                    original = new List<object>();
                    foreach (var o in adapter.objects)
                    {
                        original.Add(o);
                    }
                }

                string prefix = constraint?.ToString();
                var values = new List<object>();
                foreach (var o in original)
                {
                    // Only the start of the whole item text is matched here. Android's filter also
                    // keeps an item when any space-separated word in its text starts with the
                    // prefix.
                    if (string.IsNullOrEmpty(prefix) || (o?.ToString() ?? string.Empty).StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        values.Add(o);
                    }
                }

                return new FilterResults { Count = values.Count, ManagedValues = values };
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                // The list given to the constructor is overwritten in place with the filtered
                // items. Android's filter swaps in a new list, keeps the originals apart, and
                // calls NotifyDataSetInvalidated instead when nothing matches.
                adapter.objects.Clear();
                foreach (var o in (List<object>)results.ManagedValues)
                {
                    adapter.objects.Add(o);
                }

                adapter.NotifyDataSetChanged();
            }
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        private readonly IList<T> items;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, 0, new List<T>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, 0, objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, 0, new List<T>(objects ?? Array.Empty<T>()))
        {
        }

        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
            : base(context, resource, textViewResourceId, objects as System.Collections.IList ?? new List<T>(objects ?? Array.Empty<T>()))
        {
            items = (IList<T>)Objects;
        }

        public new virtual T GetItem(int position) => items[position];

        public virtual int GetPosition(T item) => items.IndexOf(item);

        public virtual void Add(T item)
        {
            items.Add(item);
            Changed();
        }

        public virtual void AddAll(ICollection<T> collection)
        {
            foreach (var i in collection)
            {
                items.Add(i);
            }

            Changed();
        }

        public virtual void Insert(T item, int index)
        {
            items.Insert(index, item);
            Changed();
        }

        public virtual void Remove(T item)
        {
            items.Remove(item);
            Changed();
        }
    }
}
