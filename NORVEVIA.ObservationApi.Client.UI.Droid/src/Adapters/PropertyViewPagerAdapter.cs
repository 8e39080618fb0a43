using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using AndroidX.Fragment.App;
using Android.Views;
using Java.Lang;
using AndroidX.ViewPager.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Pager adapter that shows several property fragments side by side. Each page is
    /// 1/FragmentsPerPage wide.
    /// </summary>
    public class PropertyViewPagerAdapter : FragmentStatePagerAdapter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger(); 

        /// <summary>
        /// Weak references let the fragment manager free fragments without this map keeping them
        /// alive.
        /// </summary>
        private Dictionary<int, WeakReference<PropertyFragment>> _registeredFragments;
        private int _fragmentsPerPage;
        private string[] _visiblePropertyIds;
        private IObservationViewPagerCallback _callback;
        private int _propertyType;

        public string[] VisiblePropertyIds
        {
            get
            {
                return _visiblePropertyIds;
            }
        }

        private ObservationDetailsFragment DetailsFragment
        {
            get { return _callback as ObservationDetailsFragment; }
        }

        public PropertyViewPagerAdapter(FragmentManager fm, string[] visiblePropertyIds, int fragmentsPerPage, IObservationViewPagerCallback callback, int propertyType)
            : base(fm)
        {
            _visiblePropertyIds = visiblePropertyIds;
            FragmentsPerPage = fragmentsPerPage;
            _callback = callback;
            _propertyType = propertyType;
            _registeredFragments = new Dictionary<int, WeakReference<PropertyFragment>>();
        }

        /// <summary>
        /// Gives the first position of the page that holds the position. With 3 per page, position
        /// 4 gives ceil(5/3)*3-3 = 3.
        /// </summary>
        public int CalculatePageStartIndexForPosition(int position)
        {
            return (int)System.Math.Ceiling((double)(position + 1) / (double)FragmentsPerPage) * FragmentsPerPage - FragmentsPerPage;
        }

        /// <summary>
        /// Clamped to the range 1 to property count, so that the page width and the page maths
        /// never divide by zero. If there are zero properties it is still set to 1.
        /// </summary>
        public int FragmentsPerPage
        {
            get { return _fragmentsPerPage; }
            set
            {
                if (value > _visiblePropertyIds.Length)
                {
                    Log.Debug(m => m("Calculated fragments per page ({0}) was larger than properties count ({1}). " +
                        "Fragments per page set to {1}", value, _visiblePropertyIds.Length));
                    _fragmentsPerPage = _visiblePropertyIds.Length;
                }
                else
                {
                    _fragmentsPerPage = value;
                }

                if (_fragmentsPerPage == 0)
                {
                    Log.Debug(m => m("Fragments per page cannot be 0. Fragments per page set to 1"));
                    _fragmentsPerPage = 1;
                }
            }
        }

        //Will only be called if there are no instances of PropertyFragment for position stored in fragment manager
        public override AndroidX.Fragment.App.Fragment GetItem(int position)
		{
            var propertyId = _visiblePropertyIds[position];
            var propertyValueGroupId = DetailsFragment.Presenter.GetPropertyPropertyValueGroupId(propertyId);
            return PropertyFragment.NewInstance(DetailsFragment.UserId, DetailsFragment.SheetId, propertyId, propertyValueGroupId, _propertyType);
		}

        //Will be called every time a new instance of PropertyFragment needs to be initialized, even when it was initialized earlier, but later destroyed by the fragment manager
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            //The instance of PropertyFragment will be stored in fragment manager
            var fragment = (PropertyFragment)base.InstantiateItem(container, position);
            // The callback is reassigned on every instantiation because restored fragments do not
            // keep it.
            fragment.ViewPagerCallback = _callback;

            //Add a reference pointing to the instance of the PropertyFragment, so we can reference the fragment in GetRegisteredFragment
            _registeredFragments.Add(position, new WeakReference<PropertyFragment>(fragment));

            return fragment;
        }

        /// <summary>
        /// Returns null when no fragment is registered for the position or it has already been
        /// collected.
        /// </summary>
        public PropertyFragment GetRegisteredFragment(int position)
        {
            WeakReference<PropertyFragment> reference;
            PropertyFragment fragmentTarget;

            if (_registeredFragments.TryGetValue(position, out reference))
            {
                if (reference != null && reference.TryGetTarget(out fragmentTarget))
                {
                    return fragmentTarget;
                }
            }
            Log.Info(m => m("PropertyViewPagerAdapter GetRegisteredFragment - No registered fragment found for position {0}. Will return null", position));
            return null;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            _registeredFragments.Remove(position);
            base.DestroyItem(container, position, objectValue);
        }

        /// <summary>
        /// True when the page starting at the position reaches the last item. With 4 items and 2
        /// per page, positions 2 and 3 qualify.
        /// </summary>
        public bool IsPostionInLastViewPagerPage(int position)
        {
            if (position + (FragmentsPerPage-1) >= this.Count - 1)
            {
                return true;
            }
            return false;
        }

        public int GetPageForViewPagerPosition(int position)
        {
			//Return position in 1-based format. I.e. If we're on position 0 then we need to return 1 (since we count pages from one)
			return (int)System.Math.Ceiling((decimal)(position + 1) / (decimal)this.FragmentsPerPage);
        }

        /// <summary>
        /// PositionNone makes every fragment be recreated on NotifyDataSetChanged, which
        /// ChangeFragments relies on.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionNone;
        }

        public override int Count
        {
            get { return _visiblePropertyIds.Length; }
        }

        public int PreviousViewPagerPosition { get; set; }

        public override float GetPageWidth(int position)
        {
            return 1f / this._fragmentsPerPage;
        }

        /// <summary>
        /// Call when fragments should change(When UI shows i.e. fragments for 2 images to 4. New amount of property views)
        /// </summary>
        public void ChangeFragments(string[] propertyIds)
        {
            _visiblePropertyIds = propertyIds;
            NotifyDataSetChanged();
        }
    }
}
