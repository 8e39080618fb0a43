/*
 * Declares what a sheet details view reads from its presenter: a label text paired with a value
 * for each detail, such as date, name, location, owner, trial and description.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// The communication interface to the <see cref="ISheetDetailsView"/>'s presenter.
    /// </summary>
    public interface ISheetDetailsPresenter
    {
        // Lifecycle methods
        void OnCreate(ISheetDetailsView view);

        string DateLabelText { get; }
        /// <summary>
        /// The date is nullable, so a sheet may have no date to show.
        /// </summary>
        DateTime? SheetDate { get; }

        string SheetNameLabelText { get; }
        string SheetDisplayName { get; }

        string LocationLabelText { get; }
        string LocationName { get; }

        string LocationOwnerLabelText { get; }
        string LocationOwnerName { get; }

        string TrialLabelText { get; }
        string TrialDisplayString { get; }
        
        string Title { get; }

        string DescriptionLabelText { get; }
        string SheetDescription { get; }

        bool isUsedInSingleTableView { get; set; }
    }
}
