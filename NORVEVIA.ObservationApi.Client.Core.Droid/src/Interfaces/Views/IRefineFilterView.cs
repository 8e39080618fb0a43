using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Defines a contract for the view that is used to refine the trials list based on a filter.
	/// </summary>
	/// <seealso cref="NORVEVIA.ObservationApi.Client.Core.Interfaces.Views.IRefineSelectPropertiesView" />
	/// <seealso cref="ITrialsView" />
	public interface IRefineFilterView
	{
		/// <summary>
		/// Sets the current filter options used for filtering the sheet list.
		/// </summary>
		/// <param name="options"></param>
		void SetCurrentFilterOptions(RefinementFilterOptions options);

		/// <summary>
		/// Sets the model holding the filterable properties.
		/// </summary>
		/// <param name="properties">The properties.</param>
		void SetFilterableProperties(IEnumerable<SheetPropertyView> properties);

		/// <summary>
		/// Gets the view type.
		/// </summary>
		/// <value>
		/// The type of the view.
		/// </value>
		ObservationSortViewType ViewType { get; }

		/// <summary>
		/// Sets the current item refinement options used for selecting the aggregation type.
		/// </summary>
		/// <param name="currentRefinement">The current refinement.</param>
		/// <param name="isSubitemRefinementAllowed">if set to <c>true</c> [is subitem refinement allowed].</param>
		void SetCurrentItemRefinement(ItemRefinement currentRefinement, bool isSubitemRefinementAllowed);

		/// <summary>
		/// Shows toast message.
		/// </summary>
		/// <param name="message">The message.</param>
		void ShowToastMessage(string message);
	}
}
