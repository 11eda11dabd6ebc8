/*
 * Drives a login screen. On construction it reads the login message settings from the
 * configuration service and prefills the username and password from credentials saved in
 * Akavache's secure cache. Authenticate passes the Credentials to ZendeRexDataStore and publishes
 * the result through the app-wide authentication flag. On success it records the signed-in user's
 * Oid in the secure cache, and clears the local-machine cache when that Oid differs from the one
 * stored before. IsDataCached and IsOnline mirror flags held in LocalRepository, and Username and
 * Password write straight into the Credentials object.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using TorsaTo.Configuration;
using TorsaTo.Helpers;
using TorsaTo.Models;
using TorsaTo.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using IConfiguration = TorsaTo.Configuration.IConfiguration;

namespace TorsaTo.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        Credentials credentials;
        bool areCredentialsInvalid;

        public Credentials Credentials
        {
            get => credentials;
            // Unlike Username and Password, this setter raises no change notification.
            set => credentials = value;
        }

        public string LoginMessage { get; set; }

        public bool ShowLoginMessage { get; set; }

        public bool Online { get; set; }

        public LoginViewModel(Credentials credentials = null)
        {
            LoginMessage = DependencyService.Get<IConfiguration>().LoginMessage;
            ShowLoginMessage = DependencyService.Get<IConfiguration>().ShowLoginMessage;
            Title = "Login";
            // A fresh object is used when none is passed, so Username and Password always have an
            // object to read and write.
            Credentials = credentials ?? new Credentials();
            areCredentialsInvalid = false;
            Online = true;

            try
            {
                // When no credentials were saved, this read throws and the empty catch leaves the
                // fields as set above.
                Credentials credential = Akavache.BlobCache.Secure.GetObject<Credentials>("credentials").FirstOrDefaultAsync().Wait();
                Username = credential.Username;
                Password = credential.Password;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Authenticates the user with the captured <see cref="Credentials"/>
        /// </summary>
        /// <returns>Returns bool to indicate success/failure</returns>
        public async Task<bool> Authenticate()
        {
            try
            {
                // IsBusy is cleared again on both the success and the exception path.
                IsBusy = true;

                IsAuthenticated = await ZendeRexDataStore.Authenticate(Credentials);

                if (IsAuthenticated)
                {
                    string storedOid;
                    var cache = Akavache.BlobCache.Secure;

                    try
                    {
                        // If no Oid was stored yet, this read throws and the catch below just
                        // stores the current Oid without clearing anything.
                        storedOid = Akavache.BlobCache.Secure.GetObject<String>("UserOid").FirstOrDefaultAsync().Wait();

                        // A different user than last time means the local-machine cache holds
                        // another user's data, so all of it is invalidated.
                        if (App.CurrentUser.Oid.ToString() != storedOid)
                        {
                            await Akavache.BlobCache.LocalMachine.InvalidateAll();
                        }

                        await Akavache.BlobCache.Secure.InsertObject<String>("UserOid", App.CurrentUser.Oid.ToString());
                    }
                    catch (Exception e)
                    {
                        await Akavache.BlobCache.Secure.InsertObject<String>("UserOid", App.CurrentUser.Oid.ToString());
                    }
                }

                IsBusy = false;

                return IsAuthenticated;
            }
            catch (Exception e)
            {
                IsBusy = false;

                // The error is reported to App Center before being rethrown to the caller.
                Crashes.TrackError(e);
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Checks if data is cached
        /// </summary>
        public async Task<bool> IsDataCached()
        {
            // The flag is reset first, so it ends up true only when CacheHelper reports cached
            // data.
            LocalRepository.IsDataCached = false;

            if (await CacheHelper.IsDataCached())
            {
                LocalRepository.IsDataCached = true;
            }

            return LocalRepository.IsDataCached;
        }

        /// <summary>
        /// Populates Lists
        /// </summary>
        public void PopulateLists()
        {
            try
            {
                ZendeRexDataStore.PopulateLists();
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public ICommand AuthenticateCommand { get; set; }

        public string VersionNumber => VersionTracking.CurrentVersion;

        /// <summary>
        /// Gets or sets the user name of the <see cref="Credentials"/> object
        /// </summary>
        public string Username
        {
            get { return Credentials.Username; }
            // Writes into the shared Credentials object, so Authenticate sends whatever the user
            // typed.
            set { Credentials.Username = value; OnPropertyChanged(nameof(Username)); }
        }

        /// <summary>
        /// Gets or sets the password of the <see cref="Credentials"/> object
        /// </summary>
        public string Password
        {
            get { return Credentials.Password; }
            set { Credentials.Password = value; OnPropertyChanged(nameof(Password)); }
        }

        /// <summary>
        /// Gets the authentication state
        /// </summary>
        public bool IsAuthenticated
        {
            // Backed by a static flag on App, so the state is visible outside this view model.
            get => App.IsAuthenticated;
            set
            {
                App.IsAuthenticated = value;
                OnPropertyChanged("IsAuthenticated");
            }
        }

        /// <summary>
        /// Gets the online state 
        /// </summary>
        public bool IsOnline
        {
            // Backed by LocalRepository, so the online state is shared with other code using that
            // repository.
            get => LocalRepository.IsOnline;
            set
            {
                LocalRepository.IsOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        /// <summary>
        /// Gets or sets whether the credentials are invalid
        /// </summary>
        public bool AreCredentialsInvalid
        {
            get => areCredentialsInvalid;
            set
            {
                areCredentialsInvalid = value;
                OnPropertyChanged("AreCredentialsInvalid");
            }
        }

    }
}
