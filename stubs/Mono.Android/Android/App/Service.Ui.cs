// Stand-in for the Android host (Mono.Android): Android.App.Service, the lifecycle members the stand-in host calls
// (PerformCreate/PerformDestroy run OnCreate/OnDestroy).
namespace Android.App
{
    public abstract partial class Service
    {
        public virtual void OnCreate()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void StopSelf()
        {
        }

        /// <summary>For the host: the service is created.</summary>
        public void PerformCreate()
        {
            OnCreate();
        }

        /// <summary>For the host: the service is destroyed.</summary>
        public void PerformDestroy()
        {
            OnDestroy();
        }
    }
}
