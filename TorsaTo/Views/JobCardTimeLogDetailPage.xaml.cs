/*
 * Modal page for editing a job card time log. Save runs the form validation, closes an existing
 * log at the current time, and publishes the log through MessagingCenter under a new-or-update
 * message name before dismissing the page. Cancel only dismisses the page.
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
    public partial class JobCardTimeLogDetailPage : ContentPage
    {
        JobCardTimeLogDetailViewModel viewModel;
        public JobCardTimeLogDetailPage(JobCardTimeLogDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            // Bindings in the XAML resolve against the supplied view model.
            BindingContext = this.viewModel;
            
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }
       
        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            if(! ValidationHelper.IsFormValid(viewModel, this)) { return; }

            // An open log is finished now, when the finish is saved; Cancel leaves it open.
            if (!viewModel.IsNewItem)
            {
                viewModel.JobCardTimeLog.InProgress = false;
                viewModel.JobCardTimeLog.EndDate = DateTime.Now;
            }

            // Subscribers tell inserts from updates by this name: a new item sends "SaveTimeLog",
            // an existing one "UpdateTimeLog".
            var messageName = viewModel.IsNewItem ? "SaveTimeLog" : "UpdateTimeLog";
            MessagingCenter.Send(this, messageName, viewModel.JobCardTimeLog);
            Navigation.PopModalAsync();
        }

        public void OnSelectedStatusChanged(object sender, EventArgs eventArgs)
        {
            // The picker's selection reaches the view model as its string form.
            viewModel.UpdateSelectedStatus(StatusPicker.SelectedItem.ToString());
        }
       
        public void OnSelectedEndStatusChanged(object sender, EventArgs eventArgs)
        {
            // The end-status picker follows the same string hand-off.
            viewModel.UpdateSelectedEndStatus(EndStatusPicker.SelectedItem.ToString());
        }
    }
}
