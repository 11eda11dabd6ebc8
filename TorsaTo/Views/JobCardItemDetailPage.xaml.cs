/*
 * Modal page for editing one job card item, bound to a JobCardItemDetailViewModel that is either
 * passed in or built from a JobCardDetailViewModel. Stock-code and location choices are passed to
 * the view model as they change. Save validates the form, resolves the location again, then
 * broadcasts the item through MessagingCenter and closes the page.
 */
using TorsaTo.Models;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorsaTo.Services;
using Syncfusion.SfAutoComplete.XForms;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardItemDetailPage : ContentPage
    {
        private JobCardItemDetailViewModel viewModel;

        public JobCardItemDetailPage(JobCardItemDetailViewModel viewModel)
        {
            try
            {
                InitializeComponent();

                this.viewModel = viewModel;
                BindingContext = this.viewModel;
                // The VAT switch starts disabled with either constructor.
                VatSwitch.IsEnabled = false;
            }
            catch (Exception ex) { Exception dd = new Exception(ex.Message); }
        }
        public JobCardItemDetailPage(JobCardDetailViewModel jobCardDetailViewModel)
        {

            try
            {
                InitializeComponent();

                viewModel = new JobCardItemDetailViewModel(jobCardDetailViewModel);
                BindingContext = viewModel;
                VatSwitch.IsEnabled = false;
            }
            catch (Exception ex) { throw new Exception(ex.Message); }

        }
        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // An invalid form leaves the page open with nothing sent.
            if (!ValidationHelper.IsFormValid(viewModel, this))
                return;

            // The location is resolved before sending, so the broadcast item carries the picker's
            // current choice.
            viewModel.GetSelectedLocation(LocationPicker.SelectedItem.ToString());

            // Subscribers tell an added item from an edited one by the message name alone.
            var message = viewModel.IsNewItem ? "SaveItem" : "UpdateItem";
            MessagingCenter.Send(this, message, viewModel.JobCardItem);
            Navigation.PopModalAsync();
        }

        public async void ViewChildItem_Clicked(object sender, EventArgs eventArgs)
        {
            // The child list is wrapped in a NavigationPage so it has its own navigation stack
            // while shown modally.
            await this.Navigation.PushModalAsync(new NavigationPage(new ChildItemsPage(new ChildItemsViewModel(viewModel.JobCardItem.Item))));
        }

        public void OnSelectionChanged(object sender, EventArgs eventArgs)
        {
            // The text is expected to hold "<code> -:- <description>"; the extra -1 drops the
            // space before the separator, so "AB12 -:- Bolt" gives "AB12". Text without the
            // separator after a code, such as a cleared or edited field, picks nothing.
            int separator = autoComplete.Text?.IndexOf("-:-") ?? -1;
            // A separator at index 0 would give Substring a length of -1, so it is rejected along
            // with -1 for not found.
            if (separator < 1)
                return;
            string stockCode = autoComplete.Text.Substring(0, separator - 1);
            viewModel.GetSelectedItem(stockCode);
        }

        public void OnSelectedLocationChanged(object sender, EventArgs eventArgs)
        {
            viewModel.GetSelectedLocation(LocationPicker.SelectedItem.ToString());
        }
    }
}
