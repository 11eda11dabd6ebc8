using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using System.Reactive.Disposables;
using Plugin.Connectivity;
using ScreenHost;
using TorsaTo;
using TorsaTo.Configuration;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Xamarin.Forms;
using Xunit;
using ZendeRexApi;

namespace TorsaTo.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppSession>
    {
    }

    /// <summary>
    /// The web service stand-in, started once in-process on a free loopback port, with the app's
    /// configuration pointed at it; each test starts the app afresh on the phone's platform stand-in.
    /// </summary>
    public class AppSession : IDisposable
    {
        private readonly WebApplication api;

        public AppSession()
        {
            api = ZendeRexApiServer.Build(new[] { "--port", "0" });
            api.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("ZENDEREX_API", api.Urls.First().TrimEnd('/'));
        }

        public string ApiAddress => api.Urls.First().TrimEnd('/');

        /// <summary>Starts the app on a clean device (empty cache, network on).</summary>
        public App StartApp(bool cleanDevice = true)
        {
            if (cleanDevice)
            {
                Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", Path.Combine(Path.GetTempPath(), "torsato-tests", Guid.NewGuid().ToString("N")));
            }
            // A new process starts signed out and without settings; both are static. Nor does it
            // hold the last run's pages, which would still take the messages they subscribed to.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            App.IsAuthenticated = false;
            App.Settings = null;
            CrossConnectivity.Current.IsConnected = true;
            PhonePlatform.Dialogs.Clear();
            PhonePlatform.Errors.Clear();
            return PhonePlatform.StartApp(() => new App());
        }

        /// <summary>Types the credentials on the login page and taps Login, as a user would.</summary>
        public Page SignIn(string username = "tech@example.com", string password = "secret1")
        {
            var login = (LoginPage)Application.Current.MainPage;
            var viewModel = (LoginViewModel)login.BindingContext;
            viewModel.Username = username;
            viewModel.Password = password;
            PhonePlatform.Run(async () => login.FindByName<Button>("ViewButton").SendClicked());
            PhonePlatform.Pump(TimeSpan.FromSeconds(1));
            return Application.Current.MainPage;
        }

        /// <summary>
        /// Until the returned scope ends, the app's configuration and data store point at an address
        /// where no service listens: the device has a connection but the web service is down.
        /// </summary>
        public static IDisposable ServiceDown()
        {
            var (configuration, store) = (DependencyService.Get<IConfiguration>(), DependencyService.Get<IZendeRexDataStore>());
            DependencyService.RegisterSingleton<IConfiguration>(new DownService());
            DependencyService.RegisterSingleton<IZendeRexDataStore>(new ZendeRexDataStore());
            return Disposable.Create(() =>
            {
                DependencyService.RegisterSingleton(configuration);
                DependencyService.RegisterSingleton(store);
            });
        }

        private class DownService : IConfiguration
        {
            public string ApiBaseDomain => "http://127.0.0.1:9";

            public string ApiBaseAddress => ApiBaseDomain + "/api";

            public string LoginMessage => string.Empty;

            public bool ShowLoginMessage => false;
        }

        public void Dispose()
        {
            api.StopAsync().GetAwaiter().GetResult();
        }
    }
}
