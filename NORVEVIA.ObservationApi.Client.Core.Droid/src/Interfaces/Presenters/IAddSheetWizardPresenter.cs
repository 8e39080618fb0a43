/*
 * Declares the presenter that drives the add-sheet wizard. It holds the MutableSheet being built
 * and the candidate locations, and the view feeds choices back through setters for location owner,
 * location, sheet name and property value group date. SaveButtonClicked and DeleteSheetClicked
 * handle the two buttons. The Get...Text and Get...Title methods supply labels, and
 * CreateSheetSummaryFields returns the fields for a summary list. OnCreate receives the view and
 * OnDestroy ends the screen's use of the presenter.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Sheets;
using System;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAddSheetWizardPresenter
    {
        MutableSheet MutableSheet { get; }

        List<MutableLocation> Locations { get; }

        string SelectedLocationOwnerId { get; }

        /// <summary>
        /// Nullable, so a trial without an expiration date can be represented.
        /// </summary>
        DateTime? TrialExpirationDate { get; }

        void OnCreate(IAddSheetWizardView addSheetViewController);

        string GetLocationLabelText();

        string GetLocationDisplayString(string locationId);

        string GetTrialLabelText();

        string GetTrialDisplayString();

        string GetSheetNameLabelText();

        string GetDateLabelText();

        string GetSelectTrialTitle();

        void SetPropertyValueGroupDate(DateTime dateTime);

        void SetSelectedLocationId(string locationId);

        void SetSheetName(string name);

        string GetSelectLocationTitle();

        void SaveButtonClicked();

        string GetDeleteSheetButtonText();

        void DeleteSheetClicked(IAddSheetWizardView addSheetView);

        string GetLocationOwnerLabelText();

        string GetLocationOwnerDisplayNameText();

        void SetSelectedLocationOwnerId(string locationOwnerId);

        void OnDestroy();

        List<AddSheetField> CreateSheetSummaryFields();
    }
}
