using TorsaTo.Models;
using TorsaTo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorsaTo.Services;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        JobCardDetailViewModel viewModel;
        bool IsLoading = false;

        public JobCardTabbedDetailPage(JobCardDetailViewModel viewModel, bool IsNew)
        {
            try
            {
                InitializeComponent();

                SubscribeAll();

                this.viewModel = viewModel;

                BindingContext = this.viewModel;

                this.IsLoading = true;

                this.IsLoading = false;

                

                // A new job card shows only the tabs for the card's own details; the child tabs
                // stay hidden until the card exists.
                if (IsNew)
                {
                    autoComplete.IsEnabled = true;
                    EquipmentTab.IsVisible = false;
                    ItemsTab.IsVisible = false;
                    NotesTab.IsVisible = false;
                    ImagesTab.IsVisible = false;
                    ChecklistsTab.IsVisible = false;
                    SignaturesTab.IsVisible = false;
                    TimeLogsTab.IsVisible = false;
                }
                else
                {
                    // For an existing job card the client and booked start and end cannot be
                    // changed here.
                    autoComplete.IsEnabled = false;
                    BookedDate.IsEnabled = false;
                    BookedTime.IsEnabled = false;
                    BookedDateEnd.IsEnabled = false;
                    BookedTimeEnd.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                // Rethrowing keeps only the message, so the original exception type and stack
                // trace are lost to callers.
                throw new Exception(e.Message);
            }
        }

        public JobCardTabbedDetailPage()
        {
            try
            {
                InitializeComponent();

                SubscribeAll();

                // With no view model given, an empty one is built from null.
                this.viewModel = new JobCardDetailViewModel(null);

                BindingContext = this.viewModel;

                this.IsLoading = true;

                this.IsLoading = false;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Child pages open modally in their own NavigationPage so each has its own toolbar;
        /// results come back through the messages set up in SubscribeAll.
        /// </summary>
        public async void AddNote_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardNoteDetailPage(new JobCardNoteDetailViewModel(viewModel.JobCard))));
        }
        public async void AddItem_Clicked(object sender, System.EventArgs eventArgs)
        {
            // The item page gets the whole view model rather than only the job card.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardItemDetailPage(new JobCardItemDetailViewModel(viewModel))));
        }
        public async void AddSignature_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardSignatureDetailPage(new JobCardSignatureDetailViewModel(viewModel.JobCard))));
        }
        public async void AddEquipment_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardEquipmentDetailPage(new JobCardEquipmentDetailViewModel(viewModel.JobCard))));
        }
        /// <summary>
        /// Unsubscribing before closing matches Save_Clicked so no handlers are left behind.
        /// </summary>
        public void Cancel_Clicked(object sender, System.EventArgs eventArgs)
        {
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }
        /// <summary>
        /// Order matters here: booked times are computed and assignment is checked before
        /// validation, so the checks and the sent job card use the updated values.
        /// </summary>
        public void Save_Clicked(object sender, System.EventArgs eventArgs)
        {

            viewModel.CalculateBookedTime();

            viewModel.CalculateBookedTimeEnd();

            viewModel.CheckJobCardIsAssignedToCurrentUser();

            // The checklist check runs before general form validation and returns early, so only
            // the checklist message is shown when both fail.
            if (!viewModel.ValidateChecklists())
            {
                ValidationHelper.ShowValidationHeader(this, "Please complete all checklists before saving");
                return;
            }

            if (!ValidationHelper.IsFormValid(viewModel, this)) { 
                return; 
            }

            // The message name tells the receiver whether to insert or update, so it has to match
            // the subscriber's names exactly.
            var saveMethod = viewModel.IsNewJobCard ? "SaveJobCard" : "UpdateJobCard";

            MessagingCenter.Send(this, saveMethod, viewModel.JobCard);


            // Unsubscribing before closing keeps this page from handling child-page messages once
            // it is gone.
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }

        private async void OnJobCardNoteSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardNote;
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new JobCardNoteDetailPage(new JobCardNoteDetailViewModel(item))));

            // Manually deselect item.
            JobCardNotesListView.SelectedItem = null;
        }

        private async void OnJobCardChecklistSelected(object sender, SelectedItemChangedEventArgs args)
        {

            try
            {
                var item = args.SelectedItem as JobCardChecklist;
                if (item == null)
                    return;

                await Navigation.PushModalAsync(new NavigationPage(new JobCardChecklistDetailPage(new JobCardChecklistDetailViewModel(item))));

                // Manually deselect item.
                JobCardChecklistsListView.SelectedItem = null;
            }
            catch (Exception)
            {

                throw;
            }
        }

        private async void OnJobCardItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardItem;
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new JobCardItemDetailPage(new JobCardItemDetailViewModel(viewModel, item))));

            // Manually deselect item.
            JobCardItemsListView.SelectedItem = null;
        }

        private async void OnJobCardImageSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardImage;
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new JobCardImageDetailPage(new JobCardImageDetailViewModel(item))));

            // Manually deselect item.
            JobCardImagesListView.SelectedItem = null;
        }

        private async void OnJobCardSignatureSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardSignature;
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new JobCardSignatureDetailPage(new JobCardSignatureDetailViewModel(item))));

            // Manually deselect item.
            JobCardSignaturesListView.SelectedItem = null;
        }

        private async void OnJobCardEquipmentSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardEquipment;
            if (item == null)
                return;

            // Editing equipment passes both the row and its job card to the detail view model.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardEquipmentDetailPage(new JobCardEquipmentDetailViewModel(item, viewModel.JobCard))));

            // Manually deselect item.
            JobCardEquipmentListView.SelectedItem = null;
        }

        private async void AddImage_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardImageDetailPage(new JobCardImageDetailViewModel(viewModel.JobCard))));
        }

        /// <summary>
        /// Switching tabs rebinds all lists so each tab shows the current view model collections.
        /// </summary>
        void OnSelectedTabChanged(object sender, SelectedItemChangedEventArgs args)
        {
            ResetItemSource();
        }

        /// <summary>
        /// Clearing ItemsSource before setting the same collection again forces each list to
        /// rebuild, so changes made on child pages appear even if the collection raises no change
        /// notice.
        /// </summary>
        void ResetItemSource()
        {
            JobCardNotesListView.ItemsSource = null;
            JobCardNotesListView.ItemsSource = viewModel.JobCardNotes;


            JobCardItemsListView.ItemsSource = null;
            JobCardItemsListView.ItemsSource = viewModel.JobCardItems;


            JobCardEquipmentListView.ItemsSource = null;
            JobCardEquipmentListView.ItemsSource = viewModel.JobCardEquipment;

            JobCardChecklistsListView.ItemsSource = null;
            JobCardChecklistsListView.ItemsSource = viewModel.JobCardChecklists;

            JobCardTimeLogListView.ItemsSource = null;
            JobCardTimeLogListView.ItemsSource = viewModel.JobCardTimeLogs;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebinding on every appearance picks up changes made while a modal child page was
            // open.
            ResetItemSource();

            //set Mobile Property Overrides
            var overrides = viewModel.MobilePropertyOverrideList.Where(m => m.ViewName == "JobCardTabbedDetailPage").ToList();

            foreach (var o in overrides)
            {
                if (!string.IsNullOrEmpty(o.PropertyName))
                {
                    var control = this.FindByName(o.PropertyName);

                    if(control != null) { 
                        if(control.GetType() == typeof(Picker)) { 
                            var pickerControl = (Picker)control; 
                            // A missing Disable value leaves the picker enabled; a Caption
                            // replaces its title only when not empty.
                            pickerControl.IsEnabled = o.Disable.HasValue ? !o.Disable.Value : true;
                            if (!string.IsNullOrEmpty(o.Caption))
                            {
                                ((Picker)control).Title = o.Caption;
                            }
                        }
                    }
                }
            }
        }

        private void SubscribeAll()
        {

            // Child detail pages report edits only through these messages; each handler runs only
            // while this page is subscribed, so a message sent after UnsubscribeAll is not applied
            // to this job card.
            MessagingCenter.Subscribe<JobCardNoteDetailPage, JobCardNote>(this, "UpdateNote", async (sender, jobCardNote) =>
            {
                await viewModel.UpdateJobCardNote(jobCardNote);
            });
            MessagingCenter.Subscribe<JobCardNoteDetailPage, JobCardNote>(this, "SaveNote", async (sender, jobCardNote) =>
            {
                await viewModel.CreateJobCardNote(jobCardNote);
            });

            MessagingCenter.Subscribe<JobCardItemDetailPage, JobCardItem>(this, "UpdateItem", async (sender, jobCardItem) =>
            {
                await viewModel.UpdateJobCardItem(jobCardItem);
            });
            MessagingCenter.Subscribe<JobCardItemDetailPage, JobCardItem>(this, "SaveItem", async (sender, jobCardItem) =>
            {
                await viewModel.CreateJobCardItem(jobCardItem);
            });

            MessagingCenter.Subscribe<JobCardImageDetailPage, JobCardImage>(this, "UpdateImage", async (sender, jobCardImage) =>
            {
                await viewModel.UpdateJobCardImage(jobCardImage);
            });
            MessagingCenter.Subscribe<JobCardImageDetailPage, JobCardImage>(this, "SaveImage", async (sender, jobCardImage) =>
            {
                await viewModel.CreateJobCardImage(jobCardImage);
            });

            MessagingCenter.Subscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "UpdateSignature", async (sender, jobCardSignature) =>
            {
                await viewModel.UpdateJobCardSignature(jobCardSignature);
            });
            MessagingCenter.Subscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "SaveSignature", async (sender, jobCardSignature) =>
            {
                await viewModel.CreateJobCardSignatureAsync(jobCardSignature);
            });

            MessagingCenter.Subscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "UpdateEquipment", async (sender, jobCardEquipment) =>
            {
                await viewModel.UpdateJobCardEquipmentAsync(jobCardEquipment);
            });
            MessagingCenter.Subscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "SaveEquipment", async (sender, jobCardEquipment) =>
            {
                // The equipment list is rebound after the add, so the new row is shown without
                // waiting for the tab to change or the page to reappear.
                await viewModel.CreateJobCardEquipment(jobCardEquipment);
                    JobCardEquipmentListView.ItemsSource = null;
                JobCardEquipmentListView.ItemsSource = viewModel.JobCardEquipment;
            });

            MessagingCenter.Subscribe<JobCardChecklistDetailPage, JobCardChecklist>(this, "UpdateJobCardChecklist", async (sender, jobCardChecklist) =>
            {
                await viewModel.UpdateJobCardChecklistAsync(jobCardChecklist);
            });
        }

        /// <summary>
        /// Every subscription made in SubscribeAll must be removed here with the same sender type,
        /// argument type and message name, or this page stays registered and keeps handling
        /// messages after it closes.
        /// </summary>
        private void UnsubscribeAll()
        {
            MessagingCenter.Unsubscribe<JobCardNoteDetailPage, JobCardNote>(this, "UpdateNote");
            MessagingCenter.Unsubscribe<JobCardNoteDetailPage, JobCardNote>(this, "SaveNote");
            MessagingCenter.Unsubscribe<JobCardItemDetailPage, JobCardItem>(this, "UpdateItem");
            MessagingCenter.Unsubscribe<JobCardItemDetailPage, JobCardItem>(this, "SaveItem");
            MessagingCenter.Unsubscribe<JobCardImageDetailPage, JobCardImage>(this, "UpdateImage");
            MessagingCenter.Unsubscribe<JobCardImageDetailPage, JobCardImage>(this, "SaveImage");
            MessagingCenter.Unsubscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "UpdateSignature");
            MessagingCenter.Unsubscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "SaveSignature");
            MessagingCenter.Unsubscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "UpdateEquipment");
            MessagingCenter.Unsubscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "SaveEquipment");
            MessagingCenter.Unsubscribe<JobCardChecklistDetailPage, JobCardChecklist>(this, "UpdateJobCardChecklist");
        }

        public void OnSelectedClientChanged(object sender, System.EventArgs eventArgs)
        {
            // The event also fires when the selection is cleared; a null selection is ignored.
            if (autoComplete.SelectedItem == null)
                return;

            // The client is looked up by the selected item's string form, so that text has to
            // match what GetSelectedClient expects.
            viewModel.GetSelectedClient(autoComplete.SelectedItem.ToString());
        }
    }
}
