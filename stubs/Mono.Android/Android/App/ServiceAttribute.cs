// Stand-in for the Android host (Mono.Android): Android.App.ServiceAttribute, a service's manifest entry.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
    }
}
