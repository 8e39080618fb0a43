// Stand-in for the Microsoft.AppCenter package: AppCenter, starts the reporting services; records what it is given.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public partial class AppCenter
    {
        /// <summary>
        /// The services started, in order; there is no App Center service to send to.
        /// </summary>
        public static readonly List<Type> StartedServices = new List<Type>();

        public static string AppSecret { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (StartedServices)
            {
                AppSecret = appSecret;
                StartedServices.AddRange(services);
            }
        }
    }
}
