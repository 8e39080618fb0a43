// Stand-in for the Android host (AndroidX): AndroidX.AppCompat.App.ActionBar, the bar at the top of an activity.
// Keeps its title/subtitle and display options; when it stands for a Toolbar (SetSupportActionBar) it writes the
// title and subtitle through to the toolbar.
using System;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace AndroidX.AppCompat.App
{
    [Register("androidx/appcompat/app/ActionBar", DoNotGenerateAcw = true)]
    public partial class ActionBar : Java.Lang.Object
    {
        private string title;
        private string subtitle;

        public ActionBar()
        {
        }

        public ActionBar(Toolbar toolbar)
        {
            Toolbar = toolbar;
            title = toolbar?.Title;
            subtitle = toolbar?.Subtitle;
        }

        protected ActionBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The toolbar this action bar stands for, or null.</summary>
        public Toolbar Toolbar { get; }

        public virtual string Title
        {
            get { return title; }
            set
            {
                title = value;
                if (Toolbar != null)
                {
                    Toolbar.Title = value;
                }
            }
        }

        public virtual string Subtitle
        {
            get { return subtitle; }
            set
            {
                subtitle = value;
                if (Toolbar != null)
                {
                    Toolbar.Subtitle = value;
                }
            }
        }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool HomeButtonEnabled { get; private set; }

        public bool DisplayShowTitleEnabled { get; private set; } = true;

        public bool DisplayShowHomeEnabled { get; private set; }

        public bool IsShowing { get; private set; } = true;

        public virtual View CustomView { get; set; }

        public virtual int Elevation { get; set; }

        public virtual void SetTitle(int resId)
        {
            // With no toolbar context this stub uses the number itself as the title, where Android
            // reads the string resource.
            Title = Toolbar?.Context?.Resources.GetString(resId) ?? resId.ToString();
        }

        public virtual void SetSubtitle(int resId)
        {
            Subtitle = Toolbar?.Context?.Resources.GetString(resId) ?? resId.ToString();
        }

        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public virtual void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        public virtual void SetDisplayShowTitleEnabled(bool showTitle)
        {
            DisplayShowTitleEnabled = showTitle;
        }

        public virtual void SetDisplayShowHomeEnabled(bool showHome)
        {
            DisplayShowHomeEnabled = showHome;
        }

        /// <summary>
        /// These calls are ignored in this stub, so CustomView never shows and the up indicator and
        /// icon stay unchanged, where Android applies them.
        /// </summary>
        public virtual void SetDisplayShowCustomEnabled(bool showCustom)
        {
        }

        public virtual void SetHomeAsUpIndicator(int resId)
        {
        }

        public virtual void SetHomeAsUpIndicator(Drawable indicator)
        {
        }

        public virtual void SetIcon(int resId)
        {
        }

        public virtual void Show()
        {
            IsShowing = true;
            if (Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Visible;
            }
        }

        public virtual void Hide()
        {
            IsShowing = false;
            if (Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Gone;
            }
        }
    }
}
