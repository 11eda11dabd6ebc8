/*
 * Lets the user edit one equipment record through a view model that is set as the page's binding
 * context. Changes in the autocomplete and picker selections pass the selected item's text to the
 * view model. Save checks the form, then sends the equipment through MessagingCenter as either a
 * new or an updated record, and closes the modal page. Cancel closes the page without sending
 * anything.
 */
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentDetailPage : ContentPage
    {
        /// <summary>
        /// Used by every handler below; both constructors assign it before the page can raise
        /// events.
        /// </summary>
        EquipmentDetailViewModel viewModel;

        public EquipmentDetailPage(EquipmentDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        public EquipmentDetailPage()
        {
            InitializeComponent();

            viewModel = new EquipmentDetailViewModel(null);
            BindingContext = viewModel;
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();           
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // When validation fails, no message is sent and the modal page stays open.
            if (!ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }

            // Subscribers match on this message name, so it must equal the name they registered.
            var action = viewModel.IsNewEquipment ? "SaveEquipment" : "UpdateEquipment";
            MessagingCenter.Send<EquipmentDetailPage, Equipment>(this, action, viewModel.Equipment);
            // The pop is not awaited; the message has already been delivered by then, because Send
            // runs synchronously.
            Navigation.PopModalAsync();
        }

        //Methods to handle autocomplete selected changed event
        #region AutoComplete
        public void OnSelectedClientChanged(object sender, EventArgs eventArgs)
        {
            // When the selection is cleared, SelectedItem is null, and the null-conditional
            // operator passes null to the view model.
            viewModel.GetSelectedClient(ClientAutoComplete.SelectedItem?.ToString());
        }

        public void OnSelectedLocationChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedLocation(LocationAutoComplete.SelectedItem?.ToString());
        }

        public void OnSelectedMakeChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedMake(MakeAutoComplete.SelectedItem?.ToString());
        }

        public void OnSelectedModelChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedModel(ModelAutoComplete.SelectedItem?.ToString());
        }

        public void OnSelectedEquipmentTypeChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedEquipmentType(EquipmentTypePicker.SelectedItem?.ToString());
        }
        #endregion
    }
}
