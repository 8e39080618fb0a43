// Stand-in for the Android host (Mono.Android): Android.Widget.IAdapter / IListAdapter / ISpinnerAdapter / IFilterable.
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter
    {
        int Count { get; }

        bool HasStableIds { get; }

        bool IsEmpty { get; }

        int ViewTypeCount { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        int GetItemViewType(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();

        bool IsEnabled(int position);
    }

    public partial interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public partial interface IFilterable
    {
        Filter Filter { get; }
    }
}
