// Stand-in for the Android host (Mono.Android): Android.Content.ClipData, the list of URIs a picker returns.
using System.Collections.Generic;

namespace Android.Content
{
    public sealed partial class ClipData : Java.Lang.Object
    {
        private readonly List<Item> items = new List<Item>();

        public ClipData(string label, string[] mimeTypes, Item item)
        {
            Label = label;
            MimeTypes = mimeTypes;
            // A null item is skipped here and leaves an empty clip, while Android throws
            // NullPointerException.
            if (item != null)
            {
                items.Add(item);
            }
        }

        public string Label { get; }

        public string[] MimeTypes { get; }

        public int ItemCount => items.Count;

        public void AddItem(Item item)
        {
            items.Add(item);
        }

        public Item GetItemAt(int index)
        {
            // An index out of range gives null here, while Android throws
            // IndexOutOfBoundsException.
            return index >= 0 && index < items.Count ? items[index] : null;
        }

        public static ClipData NewRawUri(string label, Android.Net.Uri uri)
        {
            return new ClipData(label, new[] { "text/uri-list" }, new Item(uri));
        }

        public partial class Item : Java.Lang.Object
        {
            public Item(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Item(string text)
            {
                Text = text;
            }

            public Android.Net.Uri Uri { get; }

            public string Text { get; }
        }
    }
}
