/*
 * Lists equipment from an EquipmentViewModel that serves both as the page's binding context and as
 * the source the search box filters. Selecting a row or pressing add opens the same detail page
 * modally, wrapped in a NavigationPage. Typing a search term replaces the list's binding with a
 * filtered sequence, and clearing the term rebinds it.
 */
using TorsaTo.Models;
using TorsaTo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentPage : ContentPage
    {
        private EquipmentViewModel viewModel;

        public EquipmentPage()
        {
            InitializeComponent();

            // The field keeps the same instance the XAML binds to, so the search handler filters
            // the list that is actually displayed.
            BindingContext = viewModel = new EquipmentViewModel();
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // Resetting SelectedItem to null below raises this event again, and this check ends
            // that second call.
            if (!(args.SelectedItem is Equipment item))
                return;

            await Navigation.PushModalAsync(new NavigationPage(new EquipmentDetailPage(new EquipmentDetailViewModel(item))));

            // Manually deselect item.
            EquipmentListView.SelectedItem = null;
        }

        private async void AddEquipment_Clicked(object sender, EventArgs e)
        {
            // Uses the same detail page as a selection, but passes null in place of an existing
            // item.
            await Navigation.PushModalAsync(new NavigationPage(new EquipmentDetailPage(new EquipmentDetailViewModel(null))));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // Clearing the search restores the binding, so a reloaded EquipmentList still
                // reaches the view.
                EquipmentListView.SetBinding(ListView.ItemsSourceProperty, nameof(viewModel.EquipmentList));
            }
            else
            {
                try
                {
                    // Both sides are lowercased, so "pump" matches serial "PUMP-01". Assigning
                    // ItemsSource directly drops the XAML binding until the search is cleared.
                    EquipmentListView.ItemsSource = viewModel
                  .EquipmentList.Where(x => (!string.IsNullOrEmpty(x.SerialNumber) && x.SerialNumber.ToLower().Contains(e.NewTextValue.ToLower()))
                      || (!string.IsNullOrEmpty(x.Description) && x.Description.ToLower().Contains(e.NewTextValue.ToLower()))
                      || (!string.IsNullOrEmpty(x.ClientCompany) && x.ClientCompany.ToLower().Contains(e.NewTextValue.ToLower()))
                      || (!string.IsNullOrEmpty(x.LocationName) && x.LocationName.ToLower().Contains(e.NewTextValue.ToLower())));
                }
                catch (Exception)
                {
                    // Any failure while building the filter shows the unfiltered list.
                    EquipmentListView.ItemsSource = viewModel.EquipmentList;
                }

            }

        }
    }
}
