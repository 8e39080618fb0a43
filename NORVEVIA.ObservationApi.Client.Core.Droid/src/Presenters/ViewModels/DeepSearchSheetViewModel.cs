/*
 * Holds deep-search sheet rows. AddItems wraps each TrialSheet in one DeepSearchSheetCellModel and
 * appends that same instance to AllItems and Items. Unlike the item view model, it neither removes
 * duplicates nor sorts.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels
{
    public class DeepSearchSheetViewModel : ReactiveObject
    {
        /// <summary>
        /// Currently all loaded Deepsearch sheets
        /// </summary>
        public List<DeepSearchSheetCellModel> AllItems { get; private set; }
        /// <summary>
        /// Currently all shown Deepsearch sheets
        /// </summary>
        public ObservableCollection<DeepSearchSheetCellModel> Items { get; private set; }

        public DeepSearchSheetViewModel()
        {
            AllItems = new List<DeepSearchSheetCellModel>();
            Items = new ObservableCollection<DeepSearchSheetCellModel>();
        }

        public void AddItems(List<TrialSheet> sheetItems)
        {
            sheetItems.ForEach((item) => {
                DeepSearchSheetCellModel model = new DeepSearchSheetCellModel(item);
                AllItems.Add(model);
                Items.Add(model);
            });
        }

        /// <summary>
        /// Searches AllItems, passing the caller's display-name function to each cell's
        /// IsResultForSearch.
        /// </summary>
        private IEnumerable<DeepSearchSheetCellModel> GetSearchResults(string text, Func<TrialSheet, string> deepsearchItemDisplayName) => AllItems.Where((item) => item.IsResultForSearch(text, deepsearchItemDisplayName));
    }
}
