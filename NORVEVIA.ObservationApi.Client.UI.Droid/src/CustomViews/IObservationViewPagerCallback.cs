using AndroidX.Fragment.App;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
	/// <summary>
	/// Interface for interaction between the ObservationViewPagerCallback and it's registered adapter.
	/// </summary>
	public interface IObservationViewPagerCallback
	{
		/// <summary>
		/// Called when SegmentedObservationViewPager child item EditText is clicked and ensure visibility, call this method for implementation.
		/// It is recommended that you wait for the child RootView to become visible, then request focus.
		/// </summary>
		/// <param name="child">The focused child fragment.</param>
		/// <param name="focused">The focused view.</param>
		void EditTextFieldClicked(Fragment child, View focused);

		/// <summary>
		/// Methods to unfocus focused View contained in the SegmentedObservationViewPagerCallback implementation.
		/// When this method is called only set `Focusable = false` call `ClearFocus()` if required.
		/// Calling `RequestFocus()` to take the focus back to the target View will result in undefined behaviour.
		/// </summary>
		void UnfocusFocusedView();
	}
}
