/*
 * Lists a set of properties in a RecyclerView and passes a tapped property to a callback found in
 * OnAttach, taken from the parent fragment or the activity. SetProperties builds a new adapter
 * from the properties and a map from property id to display text; that map comes from the callback
 * and covers only properties with a non-empty value container. The adapter is kept in a field
 * because SetProperties may run before or after OnCreateView; whichever runs second attaches it.
 * RefreshValues rebuilds the map after an edit and needs an earlier SetProperties.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.MutableValueContainers
{
    public class MutableValueContainersListFragment : Fragment
    {
        private RecyclerView _rvProperties;
        private MutableValueContainersRecyclerAdapter _adapter;
        private ICallback _callback;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.MutableValueContainersListFragmentView, container, false);
            _rvProperties = view.FindViewById<RecyclerView>(Resource.Id.rvProperties);

            // Attaches an adapter created by a SetProperties call that ran before the view
            // existed.
            if (_adapter != null)
            {
                _rvProperties.SetAdapter(_adapter);
            }

            return view;
        }

        public void SetProperties(IPropertyViewModel[] properties)
        {
            var propertyIdValueDisplayNameMap = CreatePropertyIdValueDisplayNameMap(properties);

            _adapter = new MutableValueContainersRecyclerAdapter(properties, propertyIdValueDisplayNameMap);
            // The handler reads _callback when a click arrives, not when it is registered.
            _adapter.PropertyClicked += (property) => _callback.OnPropertySelected(property);
            if (_rvProperties != null)
            {
                _rvProperties.SetAdapter(_adapter);
            }
        }

        internal void RefreshValues()
        {
            // Requires an earlier SetProperties, since _adapter is only created there; the
            // property list is read fresh from the callback.
            var propertyIdValueDisplayNameMap = CreatePropertyIdValueDisplayNameMap(_callback.Properties);
            _adapter.UpdateValueContainerDisplayNames(propertyIdValueDisplayNameMap);
            _adapter.NotifyDataSetChanged();
        }

        private Dictionary<string, string> CreatePropertyIdValueDisplayNameMap(IPropertyViewModel[] properties)
        {
            var propertyIdValueDisplayNameMap = new Dictionary<string, string>();
            // Properties with no container, or an empty one, are left out; for three properties of
            // which one is empty, the map has two entries. A duplicate property id makes
            // Dictionary.Add throw.
            foreach (var property in properties)
            {
                var mutableValueContainer = _callback.GetMutableValueContainer(property.PropertyId);
                if (mutableValueContainer != null && !mutableValueContainer.ValueContainer.IsEmpty)
                {
                    var valueDisplayValue = _callback.GetValueContainerDisplayValue(property, mutableValueContainer);
                    propertyIdValueDisplayNameMap.Add(property.PropertyId, valueDisplayValue);
                }
            }
            return propertyIdValueDisplayNameMap;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Same lookup order as the edit fragment: the parent fragment first, then the
            // activity, otherwise an exception.
            ICallback callback = this.ParentFragment as ICallback;
            if (callback != null)
            {
                _callback = callback;
            }
            else
            {
                ICallback contextCallback = context as ICallback;
                if (contextCallback != null)
                {
                    _callback = contextCallback;
                }
                else
                {
                    throw new ApplicationException(
                        "Context (activity) or ParentFragment must implement MutableValueContainersListFragment.ICallback");
                }
            }
        }

        public override void OnDetach()
        {
            // Cleared on detach, so clicks or refreshes after this point would find no callback.
            _callback = null;
            base.OnDetach();
        }

        public interface ICallback
        {
            IPropertyViewModel[] Properties { get; }

            void OnPropertySelected(IPropertyViewModel property);

            string GetValueContainerDisplayValue(IPropertyViewModel property,
                MutableValueContainer mutableValueContainer);

            MutableValueContainer GetMutableValueContainer(string propertyId);
        }
    }
}
