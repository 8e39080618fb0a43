/*
 * Backs a screen for adding a location owner. OnCreate records an analytics view event and stores
 * the view, so it must run before AddLocationOwner, which reads that view. AddLocationOwner builds
 * a new owner from the view's trimmed name and passes it to the shared loader to add and select.
 * On failure the view shows an error with the loader's reason; on success it closes with the new
 * owner's id.
 */
using System;using System.Collections.Generic;using System.Linq;using NORVEVIA.ObservationApi.Client.Core.Interfaces;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;using NORVEVIA.ObservationApi.Client.Core.LocationOwners;using NORVEVIA.ObservationApi.Client.Core.Models;using NORVEVIA.ObservationApi.Client.Core.Models.View;using NORVEVIA.ObservationApi.Client.Core.Presenters;using NORVEVIA.ObservationApi.Client.Core.Translations;using ReactiveUI;using System.Text;using NORVEVIA.ObservationApi.Client.Core.Analytics;
namespace NORVEVIA.ObservationApi.Client.Core.Presenters{
    public class AddLocationOwnerPresenter : PresenterBase, IAddLocationOwnerPresenter
    {
        private IAddLocationOwnerView _currentAddLocationOwnerView;

        /// <summary>
        /// Read from the context on every access rather than cached.
        /// </summary>
        private LocationOwnersLoader LocationOwnersLoader => ObservationApiContext.LocationOwnersLoader;

        public string LocationOwernerNameText => "Name";
        /// <summary>
        /// Rebuilt with a fresh translation each time it is read.
        /// </summary>
        public string AddLocationOwnerTitle => "Add " + Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default);


        public AddLocationOwnerPresenter(string contextId) : base(contextId)
        {
        }

        public void OnCreate(IAddLocationOwnerView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.AddLocationOwner);

            _currentAddLocationOwnerView = view;
        }

        public void AddLocationOwner()
        {
            var newOwner = LocationOwnersLoader.CreateNewMutableLocationOwner();
            newOwner.DisplayName = _currentAddLocationOwnerView.LocationOwnerDisplayName.Trim();

            if (!LocationOwnersLoader.AddAndSelectMutableLocationOwner(newOwner, out var failReason))
            {
                _currentAddLocationOwnerView.ShowErrorMessage("Unable to add " + Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default), failReason);
                // Returning here leaves the view open so the name can be edited and retried.
                return;
            }

            _currentAddLocationOwnerView.Close(newOwner.LocationOwnerId);
        }
    }
}
