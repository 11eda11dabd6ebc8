// Stand-in for the App Center SDK: starting the crash and analytics services.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static string AppSecret;
        internal static readonly List<Type> Started = new List<Type>();

        /// <summary>
        /// Records the app secret and the services started with it.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Started)
            {
                AppSecret = appSecret;
                Started.AddRange(services);
            }
        }
    }
}
