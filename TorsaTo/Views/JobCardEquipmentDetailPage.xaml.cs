/*
 * Code-behind of a modal page that edits one JobCardEquipment through the
 * JobCardEquipmentDetailViewModel it is given, which is also its binding context. The pickers pass
 * the text of their selected item to the view model. Save validates the form, sends the equipment
 * through MessagingCenter and closes the page, while Cancel closes it without sending.
 */
using TorsaTo.Services;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardEquipmentDetailPage : ContentPage
    {
        JobCardEquipmentDetailViewModel viewModel;

        public JobCardEquipmentDetailPage(JobCardEquipmentDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            if (!ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }

            // The job card page adds or replaces the equipment according to the message name.
            var message = viewModel.IsNewEquipment ? "SaveEquipment" : "UpdateEquipment";
            // For MessagingCenter to deliver this, subscribers must name this page type as sender
            // and JobCardEquipment as the argument type.
            MessagingCenter.Send(this, message, viewModel.JobCardEquipment);
            Navigation.PopModalAsync();
        }

        public void OnSelectedEquipmentChanged(object sender, EventArgs eventArgs)
        {
            // With nothing selected, SelectedItem is null, and null is passed on.
            viewModel.GetSelectedEquipment(EquipmentPicker.SelectedItem?.ToString());
        }

        public void OnSelectedFaultTypeChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedFaultType(FaultTypePicker.SelectedItem?.ToString());
        }
    }
}
