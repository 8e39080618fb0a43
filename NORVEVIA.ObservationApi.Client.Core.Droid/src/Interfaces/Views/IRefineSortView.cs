using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Defines a contract for the view that is used to sort the trials list in an ascending or descending order.
	/// </summary>
	/// <seealso cref="NORVEVIA.ObservationApi.Client.Core.Interfaces.Views.IRefineSelectPropertiesView" />
	/// <seealso cref="ITrialsView" />
	public interface IRefineSortView
	{
		/// <summary>
		/// Sets the current sorting options.
		/// </summary>
		/// <param name="options"></param>
		void SetCurrentSortOptions(SheetRefinementSortOptions options);

		/// <summary>
		/// Sets the model holding the sortable properties.
		/// </summary>
		/// <param name="properties">The properties.</param>
		void SetSortableProperties(IEnumerable<SheetPropertyView> properties);

		/// <summary>
		/// Gets the view type.
		/// </summary>
		/// <value>
		/// The type of the view.
		/// </value>
		ObservationSortViewType ViewType { get; }
    }
}
