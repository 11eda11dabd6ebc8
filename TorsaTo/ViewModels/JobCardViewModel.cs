/*
 * Holds the job card screen's state and writes job cards, time logs, team assignments and
 * checklists locally before sending them on. The card and time log lists live in LocalRepository,
 * so other code reading those collections sees the same objects. Each create or update first
 * stores the whole list in the Akavache LocalMachine cache under a fixed key, then calls
 * ZendeRexDataStore, then reloads the list through GetJobCards. CurrentJobCard must be set before
 * cancelling, before reading StartFinishText and before looking up an open time log. Errors are
 * sent to App Center Crashes and shown to the user in an alert.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TorsaTo.Models;
using TorsaTo.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class JobCardViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced as a whole through JobCardSignatures, which raises a change only when a
        /// different collection is assigned.
        /// </summary>
        ObservableCollection<JobCardSignature> jobCardSignatures;
        JobCard currentJobCard;

        /// <summary>
        /// Backed by the shared LocalRepository list, so assigning here also replaces what other
        /// readers of LocalRepository.JobCardList see.
        /// </summary>
        public ObservableCollection<JobCard> JobCards
        {
            get { return LocalRepository.JobCardList; }
            set
            {
                LocalRepository.JobCardList = value;
                OnPropertyChanged(nameof(JobCards));
            }
        }

        /// <summary>
        /// Read-only view of the shared time log list; adds made through CreateJobCardTimeLog go
        /// straight into LocalRepository.
        /// </summary>
        public ObservableCollection<JobCardTimeLog> JobCardTimeLogs
        {
            get { return LocalRepository.JobCardTimeLogsFull; }
        }

        public ObservableCollection<JobCardSignature> JobCardSignatures
        {
            get => jobCardSignatures;
            set
            {
                if (jobCardSignatures != value)
                {
                    jobCardSignatures = value;
                    OnPropertyChanged(nameof(JobCardSignatures));
                }
            }
        }

        /// <summary>
        /// Worked out again on every read from IsOpenTimeLog. Nothing in this class raises a change
        /// for it, so a bound label keeps its old text until it is read again.
        /// </summary>
        public string StartFinishText
        {
            get
            {
                if (IsOpenTimeLog()) { return "Finish"; }
                return "Start";
            }
        }
        
        public JobCard CurrentJobCard 
        {
            get => currentJobCard;
            set
            {
                currentJobCard = value;
                OnPropertyChanged(nameof(CurrentJobCard));
            }
        }
        
        public Command LoadJobCardsCommand { get; set; }
        public Command CancelCommand { get; set; }

        /// <summary>
        /// Assigning JobCards here replaces the shared LocalRepository list with an empty one, so
        /// each new instance clears the cards held there.
        /// </summary>
        public JobCardViewModel()
        {
            Title = "Job Cards";

            JobCards = new ObservableCollection<JobCard>();

            JobCardSignatures = new ObservableCollection<JobCardSignature>();

            LoadJobCardsCommand = new Command(() => ExecuteLoadJobCardsCommand());

            CancelCommand = new Command(async () => await ExecuteCancelCommand());
        }

        /// <summary>
        /// Deletes signatures only when both the mobile setting and the card's DeleteSignature flag
        /// are true. The first failed delete ends the loop, and signatures already deleted stay
        /// deleted.
        /// </summary>
        async Task DeleteSignatures(JobCard jobCard)
        {
            try
            {
                if ((App.Settings.ChangesToJobCardDeleteSignatureMobile) && (jobCard.DeleteSignature))
                {
                    foreach (var signature in jobCard.JobCardSignature)
                    {
                        await ZendeRexDataStore.DeleteJobCardSignatureAsync(signature);
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while deleting signatures. The error is {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// A card whose Oid is already in JobCards is ignored silently. Steps run in order: add to
        /// the list, cache the list, create remotely, send pending team changes, build checklists,
        /// reload. A failure skips the remaining steps, but the card stays in the list and the
        /// cache.
        /// </summary>
        public async Task CreateJobCard(JobCard jobCard)
        {
            try
            {
                if ((from j in JobCards where j.Oid == jobCard.Oid select j).FirstOrDefault() != null) { return; }

                // Sets the colour before the card is cached, so the stored copy carries it.
                jobCard.StatusColor = GetStatusColor(jobCard);

                JobCards.Add(jobCard);

                var cache = BlobCache.LocalMachine;
                await cache.Invalidate("jobCards");
                await cache.InsertObject("jobCards", JobCards);

                await ZendeRexDataStore.CreateJobCardAsync(jobCard);

                await PerformPendingOperationsOnJobCardTeamEmployees(jobCard);
                await CreateChecklists(jobCard);

                ExecuteLoadJobCardsCommand();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while creating the job card. The error is {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Does not add the card to JobCards. The cache stores the JobCards collection, so changes
        /// to a card that is not in that list are not cached.
        /// </summary>
        public async Task UpdateJobCard(JobCard jobCard)
        {
            try
            {
                jobCard.StatusColor = GetStatusColor(jobCard);

                var cache = BlobCache.LocalMachine;
                await cache.Invalidate("jobCards");
                await cache.InsertObject("jobCards", JobCards);

                await ZendeRexDataStore.UpdateJobCardAsync(jobCard);

                await PerformPendingOperationsOnJobCardTeamEmployees(jobCard);

                ExecuteLoadJobCardsCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the job card. The error is {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Finds the status whose Oid matches the card's Status and returns its Color. If no status
        /// matches or Color is null, the result is 0. For example, with statuses {A: 5, B: null}, a
        /// card in A gives 5 and a card in B gives 0.
        /// </summary>
        int GetStatusColor(JobCard jobCard)
        {
            try
            {
                return ((from s in LocalRepository.StatusList where s.Oid == jobCard.Status select s.Color).FirstOrDefault() ?? 0);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                return 0;
            }
        }

        /// <summary>
        /// EndStatus is copied from Status before the duplicate check, so even a log that is
        /// ignored as a duplicate has it overwritten.
        /// </summary>
        public async Task CreateJobCardTimeLog(JobCardTimeLog jobCardTimeLog)
        {
            try
            {
                jobCardTimeLog.EndStatus = jobCardTimeLog.Status;

                if ((from j in JobCardTimeLogs where j.Oid == jobCardTimeLog.Oid select j).FirstOrDefault() != null) { return; }

                JobCardTimeLogs.Add(jobCardTimeLog);

                var cache = BlobCache.LocalMachine;
                await cache.Invalidate("jobCardTimeLogs");
                await cache.InsertObject("jobCardTimeLogs", JobCardTimeLogs);

                await ZendeRexDataStore.CreateJobCardTimeLogAsync(jobCardTimeLog);

                // The parent card is updated so that its colour and cache entry are refreshed. A
                // log whose JobCard matches no loaded card is saved without that step.
                var jobCard = (from j in LocalRepository.JobCardList where j.Oid == jobCardTimeLog.JobCard select j).FirstOrDefault();
                if (jobCard != null)
                {
                    await UpdateJobCard(jobCard);
                }

                // When the parent is found, UpdateJobCard has already reloaded once. The reload
                // runs again here because IsBusy is cleared before the first fetch finishes.
                ExecuteLoadJobCardsCommand();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while creating the time log {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// Expects the log to be in JobCardTimeLogs already. The whole collection is cached, so a
        /// log that is not in it is sent remotely but not cached.
        /// </summary>
        public async Task UpdateJobCardTimeLog(JobCardTimeLog jobCardTimeLog)
        {
            try
            {
                var cache = BlobCache.LocalMachine;
                await cache.Invalidate("jobCardTimeLogs");
                await cache.InsertObject("jobCardTimeLogs", JobCardTimeLogs);

                await ZendeRexDataStore.UpdateJobCardTimeLogAsync(jobCardTimeLog);

                var jobCard = (from j in LocalRepository.JobCardList where j.Oid == jobCardTimeLog.JobCard select j).FirstOrDefault();
                if (jobCard != null)
                {
                    await UpdateJobCard(jobCard);
                }

                ExecuteLoadJobCardsCommand();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the time log {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// A call made while IsBusy is set is dropped without notice. GetJobCards only subscribes,
        /// so IsBusy is cleared before any data arrives.
        /// </summary>
        public void ExecuteLoadJobCardsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                GetJobCards();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                Application.Current.MainPage.DisplayAlert("Refresh Unsuccessful", $"The refresh of the current view was unsuccessful. The error is {ex.Message}", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Looks up the status by the literal description "Cancelled". If no status has that
        /// description, nothing changes. A null CurrentJobCard throws inside the try and shows the
        /// alert.
        /// </summary>
        public async Task ExecuteCancelCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var status = (from i in LocalRepository.StatusList where (i.StatusDescription == "Cancelled") select i).FirstOrDefault();
                if(status != null)
                {
                    // The status is changed on the object before the remote call and is kept if
                    // that call fails. This method neither writes the cache nor reloads the list.
                    CurrentJobCard.Status = status.Oid;

                    await ZendeRexDataStore.UpdateJobCardAsync(CurrentJobCard);
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while cancelling the job card. The error is {ex.Message}", "OK");
                // The finally block still runs, so IsBusy is reset on this path as well.
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns null both when IsBusy is set and when no log matches, so null does not prove
        /// there is no open log.
        /// </summary>
        public JobCardTimeLog FindOpenTimeLog()
        {
            if (IsBusy)
                return null;

            IsBusy = true;

            try
            {
                // A match is a log for the current user, flagged InProgress, on CurrentJobCard. If
                // several match, the first in list order is returned.
                return (from t in LocalRepository.JobCardTimeLogsFull where ((t.User == App.CurrentUser.Oid) && (t.InProgress) && (t.JobCard == CurrentJobCard.Oid)) select t).FirstOrDefault();
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the same query as FindOpenTimeLog without the IsBusy guard. Any exception, such as
        /// a null CurrentJobCard, yields false, so the button shows "Start".
        /// </summary>
        public bool IsOpenTimeLog()
        {
            try
            {
                var openTimeLog = (from t in LocalRepository.JobCardTimeLogsFull where ((t.User == App.CurrentUser.Oid) && (t.InProgress) && (t.JobCard == CurrentJobCard.Oid)) select t).FirstOrDefault();
                if (openTimeLog == null) { return false; }

                return true;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        public void GetJobCards()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                // GetAndFetchLatest can call the handler twice: once with the cached value and
                // again with the fetched one. The predicate is true whenever the cache entry is
                // older than now, so a fetch is made on nearly every load. The empty error handler
                // discards errors raised through the observable.
                cache.GetAndFetchLatest("jobCards",
                    ZendeRexDataStore.GetRemoteJobCardsAsync,
                    (offset) => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCards =>
                    {
                        // A null result clears the cache key so that stale data is not served on
                        // the next load. The on-screen list is left as it is, as it is when the
                        // fetch fails (offline, for example).
                        if (subscribedJobCards == null)
                        {
                            cache.Invalidate("jobCards");
                            return;
                        }

                        // Each result replaces the shared list, sorted by BookedTime with the
                        // newest first; for example, bookings at 08:00, 14:00 and 10:00 end up as
                        // 14:00, 10:00, 08:00.
                        ObservableCollection<JobCard> data = new ObservableCollection<JobCard>(subscribedJobCards);
                        JobCards = new ObservableCollection<JobCard>(from j in data orderby j.BookedTime descending select j);
                    }, ex => { });
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                Application.Current.MainPage.DisplayAlert("Error", $"Could not retrieve job card list. The error is {ex.Message}", "Ok");
            }
        }

        public void NotifyIfBookingConflict(TeamEmployee teamEmployee, JobCard jobCard)
        {
            // Finds the same employee in the same team on every other job card, leaving out the
            // assignment being processed and rows whose removal is pending.
            var otherJobCardTeamEmployees = LocalRepository.JobCardTeamEmployeeList.Where(t => ((t.Team == teamEmployee.Team) && (t.Employee == teamEmployee.Employee) && (t.JobCard != teamEmployee.JobCard) && (t.Operation != ApiOperation.Remove)));
            var employeesCount = otherJobCardTeamEmployees.Count();

            // Keeps the loaded cards that host one of those other assignments. The query is
            // deferred, so it runs again for each Count and FirstOrDefault.
            var jobCardsWithConflict = JobCards.Where(j => otherJobCardTeamEmployees.Select(t => t.JobCard).Contains(j.Oid));
            var jobCardsCount = jobCardsWithConflict.Count();

            // Two bookings overlap when the other card's start or end falls within this card's
            // start-to-end range, bounds included, or the other card spans this one. For example,
            // with this card booked 09:00–11:00, cards booked 10:30–12:00, 11:00–12:00 and
            // 08:00–12:00 all match.
            var conflict = jobCardsWithConflict.Where((j) => ((j.BookedTime >= jobCard.BookedTime && j.BookedTime <= jobCard.BookedTimeEnd) || ((j.BookedTimeEnd >= jobCard.BookedTime && j.BookedTimeEnd <= jobCard.BookedTimeEnd)) || (j.BookedTime <= jobCard.BookedTime && j.BookedTimeEnd >= jobCard.BookedTimeEnd))).FirstOrDefault();

            // One message without details is sent however many cards overlap; the receiver is not
            // told which card caused it.
            if (conflict != null)
            {
                MessagingCenter.Send(this, "DisplayConflictAlert");
            }
        }

        /// <summary>
        /// Pending adds are taken from the whole assignment list, not only from rows of jobCard,
        /// and each is checked for conflicts against jobCard's booked times.
        /// </summary>
        public async Task PerformPendingOperationsOnJobCardTeamEmployees(JobCard jobCard)
        {
            var teamEmployees = LocalRepository.JobCardTeamEmployeeList.Where(t => t.Operation == ApiOperation.Add);
            var count = teamEmployees.Count();

            // A failed add is shown to the user and the loop moves on to the next one.
            foreach (var teamEmployee in teamEmployees)
            {
                try
                {
                    await ZendeRexDataStore.CreateTeamEmployeeAsync(teamEmployee);
                    // The pending flag is cleared only once the add is sent or queued, so a failed
                    // add is tried again on a later save.
                    teamEmployee.Operation = null;

                    NotifyIfBookingConflict(teamEmployee, jobCard);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    await Application.Current.MainPage.DisplayAlert("Error", $"Could create the employee. The error is {ex.Message}", "Ok");
                }
            }

            // Removals are not caught here. The first failure stops the loop and passes to the
            // caller's handler, and the entries not yet sent keep their Remove flag. A sent
            // removal leaves the list, so it is not sent again on a later save.
            teamEmployees = LocalRepository.JobCardTeamEmployeeList.Where(t => t.Operation == ApiOperation.Remove).ToList();
            foreach (var teamEmployee in teamEmployees)
            {
                try
                {
                    await ZendeRexDataStore.DeleteTeamEmployeeAsync(teamEmployee);
                    LocalRepository.JobCardTeamEmployeeList.Remove(teamEmployee);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// For each checklist linked to the card's job type, copies the template checklist and its
        /// items onto the card. Checklists the card already has, and links to missing templates,
        /// are skipped.
        /// </summary>
        async Task CreateChecklists(JobCard jobCard)
        {
            try
            {
                if (jobCard.JobTypeNavigation != null)
                {
                    if (jobCard.JobTypeNavigation.JobTypeJobTypesChecklistChecklists.Count <= 0) { return; }

                    // The first status flagged IsDefault becomes the new checklist's status. If
                    // there is none, reading its Oid below throws, and the alert ends the loop.
                    var notStartedStatus = (from s in LocalRepository.StatusList where s.IsDefault == true select s).FirstOrDefault();

                    foreach (var jobTypeChecklist in jobCard.JobTypeNavigation.JobTypeJobTypesChecklistChecklists)
                    {
                        var existingChecklist = (from c in LocalRepository.JobCardChecklistsFull where c.Checklist == jobTypeChecklist.Checklists && c.JobCard == jobCard.Oid select c).FirstOrDefault();
                        if (existingChecklist != null) { continue; }
                        var checklist = (from c in LocalRepository.ChecklistList where c.Oid == jobTypeChecklist.Checklists select c).FirstOrDefault();
                        if (checklist == null) { continue; }

                        // A new Oid is generated, so a checklist added here is matched later only
                        // by its Checklist and JobCard values.
                        var jobCardChecklist = new JobCardChecklist
                        {
                            Oid = Guid.NewGuid(),
                            Checklist = checklist.Oid,
                            JobCard = jobCard.Oid,
                            Description = checklist.Description,
                            Status = notStartedStatus.Oid
                        };

                        var jobCardChecklistItems = new System.Collections.ObjectModel.Collection<JobCardChecklistItem>();
                        foreach (var item in checklist.ChecklistItem)
                        {
                            // Null Order and DataType become 0, and GroupOrder is always 0
                            // whatever the template holds.
                            var itemToAdd = new JobCardChecklistItem {
                                Oid = Guid.NewGuid(),
                                JobCardChecklist = jobCardChecklist.Oid,
                                Order = item.Order ?? 0,
                                Label = item.Label,
                                Units = item.Units,
                                DataType = item.DataType ?? 0,
                                Value = item.Value,
                                CheckListGroup = item.CheckListGroup,
                                GroupName = item.GroupName,
                                GroupOrder = 0
                            };

                            jobCardChecklistItems.Add(itemToAdd);
                        }
                        jobCardChecklist.JobCardChecklistItem = jobCardChecklistItems;

                        // Added locally and cached before the remote create, so a failed send
                        // leaves it in the local list and the cache.
                        LocalRepository.JobCardChecklistsFull.Add(jobCardChecklist);

                        var cache = BlobCache.LocalMachine;
                        await cache.Invalidate("jobCardChecklists");
                        await cache.InsertObject("jobCardChecklists", LocalRepository.JobCardChecklistsFull);

                        await ZendeRexDataStore.CreateJobCardChecklistAsync(jobCardChecklist);

                        // Items are sent after their checklist, one at a time. A failure stops the
                        // remaining items and checklists, and those already sent stay in place.
                        foreach (var item in jobCardChecklistItems)
                        {
                            await ZendeRexDataStore.CreateJobCardChecklistItemAsync(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"Could not create the checklist. The error is {ex.Message}", "Ok");
            }
        }
    }
}
