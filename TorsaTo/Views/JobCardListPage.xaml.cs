/*
 * Shows the job cards held by JobCardViewModel in a Syncfusion list and lets the user search,
 * refresh, add, tap or swipe them, opening modal detail pages for job cards and their time logs.
 * Tapping a card stores it as the view model's CurrentJobCard and opens a popup. The popup's
 * buttons read that stored card, so a tap has to come before any popup action. Detail pages report
 * saves and updates back through MessagingCenter messages subscribed in the constructor, and each
 * handler passes the received object to the view model. The conflict alert subscription is the
 * only one tied to the page's visibility.
 */
namespace TorsaTo.Views
{
    using System;
    using System.Linq;
    using ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using TorsaTo.Models;
    using Syncfusion.ListView.XForms;
    using SwipeEndedEventArgs = Syncfusion.ListView.XForms.SwipeEndedEventArgs;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardListPage : ContentPage
    {
        /// <summary>
        /// The single view model for the page, also set as BindingContext, so XAML bindings and
        /// code-behind handlers work on the same JobCards collection.
        /// </summary>
        private JobCardViewModel viewModel;

        public JobCardListPage()
        {
            InitializeComponent();

            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = false;
            // The chained assignment puts one JobCardViewModel instance in both the field and
            // BindingContext.
            this.BindingContext = viewModel = new JobCardViewModel();
            this.popupLayout.Closed += PopupLayout_Closed;

            // Each MessagingCenter message is keyed by sender type, argument type and name, so the
            // two JobCardTimeLog subscriptions under "SaveTimeLog" and under "UpdateTimeLog" both
            // run when each is sent. These stay subscribed for the life of the
            // page because the constructor never unsubscribes them.
            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTabbedDetailPage, JobCard>(this, "SaveJobCard", async (sender, jobCard) =>
            {
                await this.viewModel.CreateJobCard(jobCard);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTabbedDetailPage, JobCard>(this, "UpdateJobCard", async (sender, jobCard) =>
            {
                await this.viewModel.UpdateJobCard(jobCard);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTimeLogDetailPage, JobCardTimeLog>(this, "SaveTimeLog", async (sender, jobCardTimeLog) =>
            {
                await this.viewModel.CreateJobCardTimeLog(jobCardTimeLog);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTimeLogDetailPage, JobCardTimeLog>(this, "UpdateTimeLog", async (sender, jobCardTimeLog) =>
            {
                await this.viewModel.UpdateJobCardTimeLog(jobCardTimeLog);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTimeLogDetailPage, JobCardTimeLog>(this, "SaveTimeLog", async (sender, jobCardTimeLog) =>
            {
                // Recording a new time log marks its job card as opened. First throws if no card
                // in JobCards has an Oid equal to the log's JobCard value.
                var jobCard = this.viewModel.JobCards.First(j => j.Oid == jobCardTimeLog.JobCard);
                jobCard.Opened = true;
                await this.viewModel.UpdateJobCard(jobCard);
            });

            Xamarin.Forms.MessagingCenter.Subscribe<JobCardTimeLogDetailPage, JobCardTimeLog>(this, "UpdateTimeLog", async (sender, jobCardTimeLog) =>
            {
                var jobCard = this.viewModel.JobCards.First(j => j.Oid == jobCardTimeLog.JobCard);
                // An updated time log marks its card as no longer opened, which is the counterpart
                // of the SaveTimeLog handler above.
                jobCard.Opened = false;

                await this.viewModel.UpdateJobCard(jobCard);
            });
        }

        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                // ExecuteLoadJobCardsCommand is not awaited, so the finally block turns the
                // indicator off as soon as the call returns.
                this.pullToRefresh.IsRefreshing = true;
                viewModel.ExecuteLoadJobCardsCommand();
            }
            catch (Exception ex)
            {
                DisplayAlert("An error has occurred", ex.Message, "OK");
            }
            finally { this.pullToRefresh.IsRefreshing = false; }
        }

        void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs args)
        {
            try
            {
                // The cast gives null for any item that is not a JobCard, which both clears
                // CurrentJobCard and skips showing the popup.
                if ((viewModel.CurrentJobCard = args.ItemData as JobCard) == null)
                {
                    return;
                }

                popupLayout.Show();
            }
            catch (Exception)
            {
                throw;
            }
        }

        async void StartFinish_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The log found here is passed, together with the CurrentJobCard set by
                // OnItemSelected, to the time log detail view model.
                var openTimeLog = viewModel.FindOpenTimeLog();

                await Navigation.PushModalAsync(new NavigationPage(new JobCardTimeLogDetailPage(new JobCardTimeLogDetailViewModel(viewModel.CurrentJobCard, openTimeLog))));

                // The popup closes only after the modal page has been pushed, so it stays open if
                // the push throws.
                this.popupLayout.IsOpen = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        async void View_Clicked(object sender, EventArgs e)
        {
            try
            {
                // CurrentJobCard is null when the last tapped item was not a JobCard, and then
                // nothing opens.
                if (viewModel.CurrentJobCard == null) { return; }

                await Navigation.PushModalAsync(new NavigationPage(new JobCardTabbedDetailPage(new JobCardDetailViewModel(viewModel.CurrentJobCard), false)));

                this.popupLayout.IsOpen = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The cancel call is awaited first, so the reload below starts only after the
                // cancel has completed.
                await viewModel.ExecuteCancelCommand();
                viewModel.ExecuteLoadJobCardsCommand();

                this.popupLayout.IsOpen = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        void PopupLayout_Closed(object sender, EventArgs e)
        {
            // Clearing the selection on close leaves no card highlighted once the popup is
            // dismissed by any path.
            this.JobCardListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading happens only when the collection is empty, so coming back from a modal page
            // does not reload a list that already has items.
            if (viewModel.JobCards.Count == 0)
            {
                viewModel.LoadJobCardsCommand.Execute(null);
            }

            // This subscription is removed in OnDisappearing, so conflict alerts show only while
            // the page is visible and repeated appearances do not stack handlers.
            MessagingCenter.Subscribe<JobCardViewModel>(this, "DisplayConflictAlert", DisplayConflictAlert);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<JobCardViewModel>(this, "DisplayConflictAlert");
        }

        async void DisplayChecklistNotCompletedAlert(TorsaTo.ViewModels.JobCardViewModel obj)
        {
            await DisplayAlert("Notice: Checklist Not Complete", "One or more checklists do not have completed statuses.  Please correct and save again", "OK");
        }

        async void DisplayConflictAlert(TorsaTo.ViewModels.JobCardViewModel sender)
        {
            await DisplayAlert("Notice: Job Conflict", "This job card conflicts with a booked job for one of the employees. The job will still save but this employee will have 2 or more jobs at the same time", "OK");
        }

        void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = BindingContext as JobCardViewModel;

            // An empty or cleared search binds the list to JobCards again, so later loads show.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                this.JobCardListView.SetBinding(SfListView.ItemsSourceProperty, nameof(JobCardViewModel.JobCards));
            }
            else
            {

                try
                {
                    // A card matches when the lowercased search text occurs in any non-empty
                    // number, first name, last name or company, each also lowercased. For example,
                    // "smi" matches a ClientLastName of "Smith". Assigning ItemsSource directly
                    // replaces the binding, which the empty-text branch restores.
                    this.JobCardListView.ItemsSource = this.viewModel.JobCards.Where(x =>
                        (!string.IsNullOrEmpty(x.JobCardNumber) && x.JobCardNumber.ToLower().Contains(e.NewTextValue.ToLower())) ||
                        (!string.IsNullOrEmpty(x.ClientFirstName) && x.ClientFirstName.ToLower().Contains(e.NewTextValue.ToLower())) ||
                        (!string.IsNullOrEmpty(x.ClientLastName) && x.ClientLastName.ToLower().Contains(e.NewTextValue.ToLower())) ||
                        (!string.IsNullOrEmpty(x.ClientCompany) && x.ClientCompany.ToLower().Contains(e.NewTextValue.ToLower()))
                    );
                }
                catch (Exception)
                {
                    // If filtering throws, the full unfiltered collection is shown instead of the
                    // filtered list.
                    this.JobCardListView.ItemsSource = this.viewModel.JobCards;
                }
            }
        }

        async void AddJobCard_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Passing null and true opens the detail page for a new card. View_Clicked passes
                // the current card and false.
                await Navigation.PushModalAsync(new NavigationPage(new JobCardTabbedDetailPage(new JobCardDetailViewModel(null), true)));

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private async void ListView_Swiping(object sender, SwipeEndedEventArgs e)
        {
            // Only swipes past an offset of 70.0 act. For example, an offset of 80 to the right
            // opens the time log page for that card, while an offset of 60 does nothing and leaves
            // the swipe unreset.
            if (e.SwipeOffset > 70.0)
            {
                if (e.SwipeDirection == Syncfusion.ListView.XForms.SwipeDirection.Right)
                {
                    await Navigation.PushModalAsync(new NavigationPage(new JobCardTimeLogDetailPage(new JobCardTimeLogDetailViewModel(e.ItemData as JobCard))));
                }
                // The swipe is reset for any direction once past the threshold, including left
                // swipes that open nothing.
                this.JobCardListView.ResetSwipe(false);
            }
        }

    }
}
