/*
 * Signs the user in. The page binds to a login view model and shows alerts that the data store
 * sends through the messaging center. On success it warns about unsynced cached data, fills the
 * lists and then replaces the main page using the same mapper.
 */
using System;

using TorsaTo.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AutoMapper;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel viewModel;
        private readonly IMapper _mapper;

        public LoginPage(IMapper mapper)
        {
            InitializeComponent();
            // The mapper is only passed on to the main page after sign-in, so a null one fails
            // here instead of at login.
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            VersionTracking.Track();
            BindingContext = viewModel = new LoginViewModel(null);
            // The "Alert" subscription is removed when a sign-in replaces this page.
            MessagingCenter.Subscribe<Services.ZendeRexDataStore, string>(this, "Alert", async (sender, arg) =>
            {
                await DisplayAlert("Alert", arg, "OK");
            });
        }

        async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // A failed attempt also resets the app-wide flag to false, but a thrown exception
                // leaves its earlier value.
                App.IsAuthenticated = await viewModel.Authenticate();
                if (App.IsAuthenticated)
                {
                    if (await viewModel.IsDataCached())
                    {
                        // Awaiting the warning holds navigation until the user dismisses it.
                        await Application.Current.MainPage.DisplayAlert("Data needs to be synced", "You have unsynced data. Please sync it before using the app in online mode", "Ok");
                    }

                    viewModel.PopulateLists();
                    MessagingCenter.Unsubscribe<Services.ZendeRexDataStore, string>(this, "Alert");
                    Application.Current.MainPage = new MainPage(_mapper);
                }
                else
                {
                    ErrorMessage.Text = $"Login failed";
                    viewModel.AreCredentialsInvalid = true;
                }

            }
            catch (Exception ex)
            {
                // Exceptions set the same invalid-credentials flag as a rejected login.
                ErrorMessage.Text = $"An error has occurred while logging in: {ex.Message}";
                viewModel.AreCredentialsInvalid = true;
            }
        }
}
}
