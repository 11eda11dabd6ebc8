/*
 * Modal page for editing one client, bound to a ClientDetailViewModel. Save validates the form,
 * broadcasts the client through MessagingCenter as a new or updated client, then closes the modal.
 * Cancel closes it without sending anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorsaTo.Models;
using TorsaTo.ViewModels;
using TorsaTo.Services;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientTabbedDetailPage : ContentPage
    {
        ClientDetailViewModel viewModel;
        public ClientTabbedDetailPage(ClientDetailViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            this.BindingContext = this.viewModel;
        }
        public ClientTabbedDetailPage()
        {
            InitializeComponent();
            viewModel = new ClientDetailViewModel(null);
            this.BindingContext = viewModel;
        }
        public void Cancel_Clicked(object sender, System.EventArgs eventArgs)
        {
            this.Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, System.EventArgs eventArgs)
        {
            // On invalid input the page stays open and nothing is sent.
            if (!ValidationHelper.IsFormValid(viewModel, this)) { return; }
            var message = viewModel.IsNewClient ? "SaveClient" : "UpdateClient";
            // Subscribers must listen with this page type as sender and the same message string.
            MessagingCenter.Send(this, message, viewModel.Client);
            this.Navigation.PopModalAsync();
        }
    }
}
