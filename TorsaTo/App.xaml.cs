/*
 * Sets up the app and holds its session state in static members. The constructor registers
 * licences, builds one shared mapper, registers services with DependencyService, then picks the
 * login or main page. Token's setter stamps TokenExpiry, and IsAuthenticated is true only while
 * the flag is set and that expiry is still ahead. Logout goes back to the login page and clears
 * the flag.
 */
using AutoMapper;
using TorsaTo.Configuration;
using TorsaTo.Models;
using TorsaTo.Views;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Akavache;


namespace TorsaTo
{
    public partial class App : Application
    {
        /// <summary>
        /// Built once in the constructor; Logout reuses it for the new LoginPage.
        /// </summary>
        private static IMapper mapper;
        /// <summary>
        /// Raw flag; read it through IsAuthenticated, which also checks expiry.
        /// </summary>
        private static bool isAuthenticated = false;
        public static IEnumerable<ClientApplication> clientApplications { get; set; }
        public static User CurrentUser { get; set; }
        private static string token;
        private static Settings settings;
        private static Credentials credentials;
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
            Registrations.Start("ZendeRex");

            InitializeComponent();
            mapper = AppBootstrapper.CreateMapper();

            DependencyService.Register<Configuration.Configuration>();
            DependencyService.Register<Services.ZendeRexDataStore>();

            // Until Token is assigned, TokenExpiry is DateTime.MinValue, so this takes the
            // LoginPage branch.
            if (!IsAuthenticated)
            {
                MainPage = new LoginPage(mapper);
            }
            else

                MainPage = new MainPage(mapper);
        }

        public static void Logout()
        {
            App.Current.MainPage = new LoginPage(mapper);
            IsAuthenticated = false;
        }
    

        public static bool IsAuthenticated
        {
            // Example: token set at 09:00 gives expiry 14:00; at 14:01 this is false even though
            // the flag is still true.
            get { return (isAuthenticated && TokenExpiry > DateTime.Now) ? true : false; }

            set { isAuthenticated = value; }
        }

        public static string Token
        {
            get { return token; }

            set
            {
                token = value;
                // Every assignment restarts the 300-minute window from the local clock.
                TokenExpiry = DateTime.Now.AddMinutes(300);
            }
        }

        public static Models.Settings Settings
        {
            get { return settings; }

            set { settings = value; }
        }

        public static Credentials Credentials
        {
            get { return credentials; }

            set { credentials = value; }
        }

        public static DateTime TokenExpiry { get; set; }

        protected override void OnStart()
        {
            // Analytics and crash reporting start here, after the constructor has chosen the first
            // page.
            AppCenter.Start("android=APPCENTER_ANDROID_SECRET;" +
                  "ios=APPCENTER_IOS_SECRET;",
                  typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
