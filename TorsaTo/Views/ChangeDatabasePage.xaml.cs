/*
 * Page code that binds a new view model, authenticates when the button is clicked, and on success
 * replaces the app's main page with one built from the injected mapper.
 */
using AutoMapper;
using TorsaTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeDatabasePage : ContentPage
    {
        private ClientApplicationViewModel viewModel;
        private readonly IMapper _mapper;

        public ChangeDatabasePage(IMapper mapper)
        {
            InitializeComponent();

            _mapper = mapper;

            // The same instance serves the XAML bindings and the click handler, so authentication
            // uses what the page's controls filled in.
            BindingContext = viewModel = new ClientApplicationViewModel();
        }

        /// <summary>
        /// async void is required by the Clicked event signature; Authenticate reports a
        /// failure as false.
        /// </summary>
        private async void OnChangeButtonClicked(object sender, System.EventArgs e)
        {
            App.IsAuthenticated = await viewModel.Authenticate();
            if (App.IsAuthenticated)
            {
                // When authentication fails, this page stays shown.
                Application.Current.MainPage = new MainPage(_mapper);
            }
        }
    }
}
