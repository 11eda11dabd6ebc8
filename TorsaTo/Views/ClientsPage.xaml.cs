/*
 * Shows a searchable list of clients from a view model and opens a modal tabbed detail page,
 * either for a tapped client or for a new one. Clients are loaded on first appearance when the
 * list is empty. The search handler switches the list between a filtered result and a binding to
 * the full collection.
 */
using System;
using System.Linq;
using TorsaTo.Models;
using TorsaTo.ViewModels;
using Xamarin.Forms;

namespace TorsaTo.Views
{
    public partial class ClientsPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so the handlers use the same instance that serves as the page's
        /// BindingContext.
        /// </summary>
        ClientsViewModel viewModel;

        public ClientsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ClientsViewModel();
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Client;
            // Selection also changes to null when the item is deselected below, so that second
            // event stops here.
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new ClientTabbedDetailPage(new ClientDetailViewModel(item))));

            // Manually deselect item.
            ClientsListView.SelectedItem = null;
        }

        async void AddClient_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ClientTabbedDetailPage(new ClientDetailViewModel())));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading only when the list is empty means returning from a modal detail page does
            // not reload it.
            if (viewModel.Clients.Count == 0)
                viewModel.LoadClientsCommand.Execute(null);
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the search box shows the full list again, bound so that a reloaded list
            // still reaches the view.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ClientsListView.SetBinding(ListView.ItemsSourceProperty, nameof(viewModel.Clients));
                return;
            }

            try
            {
                // This is a case-insensitive substring match on first name, last name, company or
                // email, and empty fields are skipped. For example, "ac" matches a company named
                // "Acme". Assigning directly replaces the XAML binding until the box is cleared.
                ClientsListView.ItemsSource = viewModel.Clients.Where(x => (!string.IsNullOrEmpty(x.FirstName) && x.FirstName.ToLower().Contains(e.NewTextValue.ToLower())) || (!string.IsNullOrEmpty(x.LastName) && x.LastName.ToLower().Contains(e.NewTextValue.ToLower())) || (!string.IsNullOrEmpty(x.Company) && x.Company.ToLower().Contains(e.NewTextValue.ToLower())) || (!string.IsNullOrEmpty(x.Email) && x.Email.ToLower().Contains(e.NewTextValue.ToLower())));
            }
            catch ( Exception ex)
            {
                // If filtering fails, the list falls back to the unfiltered collection.
                ClientsListView.ItemsSource = viewModel.Clients;
            }
        }
    }
}
