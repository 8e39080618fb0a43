/*
 * Holds a title row for a photo list; SetTitle writes the given text into the dateText view found
 * once in the constructor.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
	public class PhotoTitleViewHolder : RecyclerView.ViewHolder
	{
		private readonly TextView _txtTitle;
        
		public PhotoTitleViewHolder(View itemView) : base(itemView)
		{
			_txtTitle = itemView.FindViewById<TextView>(Resource.Id.dateText);
		}

		public void SetTitle(string title)
		{
			_txtTitle.Text = title;
		}
	}
}
