/*
 * Modal page for editing an AddressBase through its view model. Save checks that street and suburb
 * are filled in, then sends the address over MessagingCenter as "SaveAddress" for a new address or
 * "UpdateAddress" otherwise, and closes the page. Cancel closes it without sending anything.
 */
using TorsaTo.Models;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressBaseDetailPage : ContentPage
    {
        private TorsaTo.ViewModels.AddressBaseDetailViewModel viewModel;

        public AddressBaseDetailPage(TorsaTo.ViewModels.AddressBaseDetailViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        /// <summary>
        /// Builds a view model from null so the page still has a binding context when none is
        /// passed in.
        /// </summary>
        public AddressBaseDetailPage()
        {
            InitializeComponent();

            viewModel = new AddressBaseDetailViewModel(null);
            BindingContext = viewModel;
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            if (!Validate())
                return;

            var MessageName = viewModel.IsNewAddress == true ? "SaveAddress" : "UpdateAddress";
            // Subscribers tell insert from update only by the message name.
            MessagingCenter.Send<AddressBaseDetailPage, AddressBase>(this, MessageName, viewModel.AddressBase);
            Navigation.PopModalAsync();
        }

        bool Validate()
        {
            // Null or empty counts as missing, but whitespace-only text passes; the alert is not
            // awaited.
            if (viewModel.Street == string.Empty || viewModel.Street == "" || viewModel.Street == null)
            {
                 DisplayAlert("Error", "Please enter a street", "OK");
                return false;
            }
            // Street is checked first, so at most one alert shows per save.
            if(viewModel.Suburb == string.Empty || viewModel.Suburb == "" || viewModel.Suburb == null)
            {
                DisplayAlert("Error", "Please enter a suburb", "OK");
                return false;
            }
            return true;
        }
    }
}
