/*
 * Provides list adapters for picking a single value: CodeTableArrayAdapter for code table values
 * with text filtering, and BooleanArrayAdapter for labelled true/false choices. Both draw the row
 * at the selected index in highlight colours and every other row in normal colours, and -1 means
 * no selection. CodeTableArrayAdapter keeps the full list alongside the list currently shown. Its
 * nested filter matches against the full list, swaps the shown list, and then looks the selection
 * up again by its CodeTableValueId, because a value can sit at a different index after filtering.
 * After each filter pass it asks the owning CodeTableValueView to bring the selected value into
 * view.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class CodeTableArrayAdapter : ArrayAdapter<CodeTableValue>
    {
        private readonly int _resourceId;

        private readonly CodeTableArrayFilter _filter;

        /// <summary>
        /// The values currently shown. Count, GetView and the index lookups all read this list, and
        /// the filter replaces it.
        /// </summary>
        private System.Collections.Generic.List<CodeTableValue> _codeTableValues;
        /// <summary>
        /// The unfiltered list, the same reference as the constructor argument. Every filter pass
        /// matches against it, so narrowing the text and then widening it brings back values that
        /// were dropped.
        /// </summary>
        private readonly System.Collections.Generic.List<CodeTableValue> _originalCodeTableValues;

        /// <summary>
        /// Index into _codeTableValues, not into the original list. It is -1 when nothing is
        /// selected or when the selected value is filtered out.
        /// </summary>
        private int _selectedIndex;

        private readonly Activities.Observation.ValueViews.CodeTableValueView _parent;

        /// <summary>
        /// Unlike the index, the id stays valid across filtering; PublishResults uses it to find
        /// the new index.
        /// </summary>
        private string _selectedCodeTableValueId;

        public CodeTableArrayAdapter(Android.Content.Context context,
                                     int resourceId,
                                     System.Collections.Generic.List<CodeTableValue> codeTableValues,
                                     Activities.Observation.ValueViews.CodeTableValueView parent)
            : base(context, resourceId, codeTableValues)
        {
            _resourceId = resourceId;
            _codeTableValues = codeTableValues;
            _originalCodeTableValues = codeTableValues;
            _selectedIndex = -1;
            _filter = new CodeTableArrayFilter(this);
            _parent = parent;
        }

        private void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Overridden so the row count follows the filtered list rather than the list given to the
        /// base ArrayAdapter.
        /// </summary>
        public override int Count
        {
            get { return _codeTableValues.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // create the item in the listview
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context)
                                            .Inflate(_resourceId, parent, false);
            }

            var codeTableValue = _codeTableValues[position];

            // Both branches set the colours because convertView may be a recycled row still
            // coloured for the other state.
            if (position != _selectedIndex)
            {
                convertView.SetBackgroundColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(convertView.Context, Resource.Color.codetable_normal)));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                           .SetTextColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(convertView.Context, Resource.Color.black)));
            }
            else
            {
                convertView.SetBackgroundColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(convertView.Context, Resource.Color.codetable_highlight)));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                           .SetTextColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(convertView.Context, Resource.Color.white)));
            }

            convertView.FindViewById<TextView>(Resource.Id.displayName).Text = codeTableValue.DisplayName;

            return convertView;
        }

        /// <summary>
        /// The index is resolved in the list currently shown. An id that is not there gives -1, so
        /// no row is highlighted, but the id is still kept for later filter passes.
        /// </summary>
        public void SetSelectedIndexForCodeTableValueId(string codeTableValueId)
        {
            var indexForCodeTableValueId = FindIndexForCodeTableValueId(codeTableValueId);

            SetSelectedIndex(indexForCodeTableValueId);

            _selectedCodeTableValueId = codeTableValueId;
        }

        public int FindIndexForCodeTableValueId(string codeTableValueId)
        {
            // A null or empty id, or one with no match, returns -1.
            if (string.IsNullOrEmpty(codeTableValueId)) return -1;

            var valueForCodeTableValueId =
                _codeTableValues.FirstOrDefault(x => x.CodeTableValueId == codeTableValueId);

            if (valueForCodeTableValueId == null) return -1;

            return _codeTableValues.IndexOf(valueForCodeTableValueId);
        }

        public void ClearSelectedIndex()
        {
            SetSelectedIndex(-1);

            _selectedCodeTableValueId = null;
        }

        public CodeTableValue GetCodeTableValueAtPosition(int position)
        {
            return _codeTableValues[position];
        }


        public override Android.Widget.Filter Filter
        {
            get
            {
                return _filter;
            }
        }

        private static readonly Core.Logging.ILogger Log = Core.Logging.LogManager.GetCurrentClassLogger();

        private class CodeTableArrayFilter : Android.Widget.Filter
        {
            private readonly CodeTableArrayAdapter _adapter;

            public CodeTableArrayFilter(CodeTableArrayAdapter adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// Android runs this off the UI thread; it only reads the original list and builds new
            /// results. The match is a case-insensitive substring test, so "ab" matches "Cabbage",
            /// and empty text matches every value. A null constraint returns results with no
            /// values, which PublishResults ignores.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();

                var filteredValues = new System.Collections.Generic.List<CodeTableValue>();

                if (constraint == null)
                {
                    return results;
                }

                if (_adapter._originalCodeTableValues != null &&
                    _adapter._originalCodeTableValues.Any())
                {
                    filteredValues.AddRange(_adapter._originalCodeTableValues.Where(value => value.DisplayName.ToLower()
                                                                                                  .Contains(constraint.ToString().ToLower())));
                }

                // Results cross into Java, so each value is wrapped as a Java object here and
                // unwrapped again in PublishResults.
                results.Values = Java.Lang.Object.FromArray(filteredValues.Select(r => r.ToJavaObject())
                                                                          .ToArray());
                results.Count = filteredValues.Count;
                constraint.Dispose();

                return results;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (constraint == null)
                {
                    Log.Error(m => m("PublishResults - constraint is null"));
                    return;
                }

                if (results == null)
                {
                    Log.Error(m => m("PublishResults - results is null"));
                    return;
                }

                if (results.Values == null)
                {
                    Log.Error(m => m("PublishResults - results.Values is null"));
                    return;
                }

                if (_adapter == null)
                {
                    Log.Error(m => m("PublishResults - _adapter is null"));
                    return;
                }

                // Runs on the UI thread. Values that cannot be unwrapped are logged and left out,
                // so the shown list can end up shorter than results.Count.
                using (Java.Lang.Object values = results.Values)
                {
                    var objects = values.ToArray<Java.Lang.Object>();
                    var result = new System.Collections.Generic.List<CodeTableValue>();

                    foreach (var obj in objects)
                    {
                        var newCodeTableValue = obj.ToNetObject<CodeTableValue>();

                        if (newCodeTableValue == null)
                        {
                            Log.Error(m => m("PublishResults - Unable to cast Java.Lang.Object to CodeTableValue using ToNetObject"));
                            continue;
                        }

                        result.Add(newCodeTableValue);
                    }

                    _adapter._codeTableValues = result.ToList();
                }

                // The selection is found again by id, because the index from before filtering may
                // now point at a different value or past the end of the list.
                var tempIndex = _adapter.FindIndexForCodeTableValueId(_adapter._selectedCodeTableValueId);

                _adapter._selectedIndex = tempIndex;

                _adapter.NotifyDataSetChanged();

                // Runs after the shown list and the selected index have both been updated.
                _adapter._parent.EnsureSelectedValueIsOnScreen();

                constraint.Dispose();
                results.Dispose();
            }
        }
    }

    /// <summary>
    /// Rows show each pair's Key as the label; this adapter never reads the bool.
    /// </summary>
    public class BooleanArrayAdapter : ArrayAdapter<System.Collections.Generic.KeyValuePair<string, bool>>
    {
        private readonly int _resourceId;
        private readonly System.Collections.Generic.KeyValuePair<string, bool>[] _booleanValues;

        private int _selectedIndex;

        public BooleanArrayAdapter(Android.Content.Context context,
                                   int resourceId,
                                   System.Collections.Generic.KeyValuePair<string, bool>[] booleanValues)
            : base(context, resourceId, booleanValues)
        {
            _resourceId = resourceId;
            _booleanValues = booleanValues;
            _selectedIndex = -1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // create the item in the listview
            if (convertView == null)
            {
                convertView = LayoutInflater.From(Context)
                                            .Inflate(_resourceId, parent, false);
            }

            var booleanValue = _booleanValues[position];

            // As in CodeTableArrayAdapter, both branches set colours so that recycled rows lose
            // their previous highlight.
            if (position != _selectedIndex)
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_normal));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                           .SetTextColor(convertView.Resources.GetColor(Resource.Color.black));
            }
            else
            {
                convertView.SetBackgroundColor(convertView.Resources.GetColor(Resource.Color.codetable_highlight));
                convertView.FindViewById<TextView>(Resource.Id.displayName)
                           .SetTextColor(convertView.Resources.GetColor(Resource.Color.white));
            }

            convertView.FindViewById<TextView>(Resource.Id.displayName).Text = booleanValue.Key;

            return convertView;
        }

        /// <summary>
        /// Pass -1 to clear the highlight; all rows are redrawn.
        /// </summary>
        public void SetSelectedIndex(int index)
        {
            _selectedIndex = index;
            NotifyDataSetChanged();
        }
    }
}
