using NORVEVIA.ObservationApiV3.DataTransferObjects.DataTypes;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoHelpers;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoInterfaces;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoInterfaces.Filters;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoInterfaces.ObservationDetails;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoInterfaces.Selectable;using NORVEVIA.ObservationApiV3.DataTransferObjects.DtoInterfaces.Unknown;using NORVEVIA.ObservationApiV3.DataTransferObjects.Dtos;using NORVEVIA.ObservationApiV3.DataTransferObjects.Dtos.ObservationDetails;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Brokered;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.ExpeditionRegistration;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.MeasurementCalculation;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.ObservationDetails;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.PageLayout;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Picklists;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Reporting;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Stars;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Translations;using NORVEVIA.ObservationApiV3.DataTransferObjects.ResponseObjects.Users;using System;using System.Collections.Generic;using System.Linq;using NORVEVIA.ObservationApi.Client.Core.Analytics.Managers;using NORVEVIA.ObservationApi.Client.Core.Analytics.Messages;using NORVEVIA.ObservationApi.Client.Core.Application.Configuration;using NORVEVIA.ObservationApi.Client.Core.Authentication;using NORVEVIA.ObservationApi.Client.Core.CookiesHelper;using NORVEVIA.ObservationApi.Client.Core.DeviceCameraManagement.Messages;using NORVEVIA.ObservationApi.Client.Core.Extensions;using NORVEVIA.ObservationApi.Client.Core.Helpers;using NORVEVIA.ObservationApi.Client.Core.Helpers.SplitHelpers;using NORVEVIA.ObservationApi.Client.Core.Interfaces;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Managers;using NORVEVIA.ObservationApi.Client.Core.Interfaces.PageManagement;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters.MediaManager;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Routing;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Services;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views.Installation;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Workspace;using NORVEVIA.ObservationApi.Client.Core.KeyValueStore;using NORVEVIA.ObservationApi.Client.Core.Localisation.LocalisedServices;using NORVEVIA.ObservationApi.Client.Core.LocationOwners;using NORVEVIA.ObservationApi.Client.Core.Measurements;using NORVEVIA.ObservationApi.Client.Core.MediaFilesHelper;using NORVEVIA.ObservationApi.Client.Core.Models;using NORVEVIA.ObservationApi.Client.Core.Models.ApiService;using NORVEVIA.ObservationApi.Client.Core.Models.Constants;using NORVEVIA.ObservationApi.Client.Core.Models.Dialog;using NORVEVIA.ObservationApi.Client.Core.Models.MappingDtos;using NORVEVIA.ObservationApi.Client.Core.Models.PickListManagement.Helpers;using NORVEVIA.ObservationApi.Client.Core.Models.Search;using NORVEVIA.ObservationApi.Client.Core.Models.View;using NORVEVIA.ObservationApi.Client.Core.Models.Workspace;using NORVEVIA.ObservationApi.Client.Core.Models.Workspace.List;using NORVEVIA.ObservationApi.Client.Core.OfflineMessages;using NORVEVIA.ObservationApi.Client.Core.Observations.Workers;using NORVEVIA.ObservationApi.Client.Core.Observers;using NORVEVIA.ObservationApi.Client.Core.PageManager;using NORVEVIA.ObservationApi.Client.Core.Permissions;using NORVEVIA.ObservationApi.Client.Core.PickLists;using NORVEVIA.ObservationApi.Client.Core.Presenters;using NORVEVIA.ObservationApi.Client.Core.Routing;using NORVEVIA.ObservationApi.Client.Core.SheetExtras.Workers;using NORVEVIA.ObservationApi.Client.Core.SheetItems.Workers;using NORVEVIA.ObservationApi.Client.Core.Sheets.Workers;using NORVEVIA.ObservationApi.Client.Core.StatementHandler;using NORVEVIA.ObservationApi.Client.Core.Translations;using ReactiveUI;using System.Text;using NORVEVIA.ObservationApi.Client.Core.Analytics;using NORVEVIA.ObservationApi.Client.Core.DtoHelpers;using NORVEVIA.ObservationApi.Client.Core.Helpers.TimeZone;using NORVEVIA.ObservationApi.Client.Core.Helpers.ViewColumnHelper;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters.Routing;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters.Sheet;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Workspace.ViewInstances;using NORVEVIA.ObservationApi.Client.Core.Localisation;using NORVEVIA.ObservationApi.Client.Core.Models.ApiService.Endpoints;using NORVEVIA.ObservationApi.Client.Core.Models.Authentication;using NORVEVIA.ObservationApi.Client.Core.Models.Context;using NORVEVIA.ObservationApi.Client.Core.Models.Measurements;using NORVEVIA.ObservationApi.Client.Core.Models.PageLayout;using NORVEVIA.ObservationApi.Client.Core.Models.View.Sheet;using NORVEVIA.ObservationApi.Client.Core.Models.View.Sheet.Interfaces;using NORVEVIA.ObservationApi.Client.Core.Models.Workspace.Appearance;using NORVEVIA.ObservationApi.Client.Core.Models.Workspace.Rendering;using NORVEVIA.ObservationApi.Client.Core.PickLists.ListPages;using NORVEVIA.ObservationApi.Client.Core.PickLists.ListPages.Stars;using NORVEVIA.ObservationApi.Client.Core.PickLists.ListPages.Stars.Helpers;using NORVEVIA.ObservationApi.Client.Core.PickLists.PickListPages;using NORVEVIA.ObservationApi.Client.Core.Presenters.ObservationDetails.ObservationDetailRules.LengthRules;using NORVEVIA.ObservationApi.Client.Core.SheetItems;using NORVEVIA.ObservationApi.Client.Core.Workspace;using NORVEVIA.ObservationApi.Client.Core.Workspace.ViewInstances;
namespace NORVEVIA.ObservationApi.Client.Core.Presenters{
    /// <summary>
    /// Presenter for the add-location-owner screen. It holds the view given to OnCreate, builds a
    /// new owner from the entered name, and either closes with the new owner's id or shows an
    /// error.
    /// </summary>
    public class AddLocationOwnerPresenter : PresenterBase, IAddLocationOwnerPresenter
    {
        private IAddLocationOwnerView _currentAddLocationOwnerView;

        private LocationOwnersLoader LocationOwnersLoader => ObservationApiContext.LocationOwnersLoader;

        /// <summary>
        /// This label is a fixed string and, unlike the title, does not pass through the
        /// translator.
        /// </summary>
        public string LocationOwernerNameText => "Name";
        /// <summary>
        /// The entity name comes from the translator, so the title follows whatever term is
        /// configured for a location owner; the "Add " prefix itself is not translated.
        /// </summary>
        public string AddLocationOwnerTitle => "Add " + Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default);


        /// <summary>
        /// contextId is passed to the base class, which supplies ObservationApiContext and so the
        /// loader used here.
        /// </summary>
        public AddLocationOwnerPresenter(string contextId) : base(contextId)
        {
        }

        public void OnCreate(IAddLocationOwnerView view)
        {
            // The screen view is recorded on every OnCreate, so recreating the view records it
            // again.
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddLocationOwner);

            // AddLocationOwner reads from and reports to this view, so OnCreate must run first;
            // before that the field is null.
            _currentAddLocationOwnerView = view;
        }

        public void AddLocationOwner()
        {
            // The owner is created through the loader rather than constructed here, so the loader
            // supplies its id and defaults before the display name is set.
            var newOwner = LocationOwnersLoader.CreateNewMutableLocationOwner();
            // The name is trimmed before it is stored, so leading or trailing spaces never reach
            // the loader; a name of only spaces becomes an empty string and is left to the loader
            // to accept or reject.
            newOwner.DisplayName = _currentAddLocationOwnerView.LocationOwnerDisplayName.Trim();

            // On failure the view stays open and its text is kept, so the user can correct the
            // name and retry; failReason is passed through as the message detail.
            if (!LocationOwnersLoader.AddAndSelectMutableLocationOwner(newOwner, out var failReason))
            {
                // The heading repeats the translated entity name so that it matches the title
                // wording.
                _currentAddLocationOwnerView.ShowErrorMessage("Unable to add " + Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default), failReason);
                return;
            }

            // The view is closed only after the loader has both added and selected the owner, so
            // the caller receives the id of an owner that is already the current selection.
            _currentAddLocationOwnerView.Close(newOwner.LocationOwnerId);
        }
    }
}
