/*
 * Drives the job card screens end to end against a running web service. Each test signs in through
 * the shared AppSession, works the controls through the ScreenHost Screen text rendering or calls
 * the view models directly, and then checks both the app's collections and the rows the service
 * returns over HTTP. NewCard and Send create records on the service with the signed-in user's
 * bearer token, and Rows and Saved read them back. Act finds a control by the text of its rendered
 * line. SignIn must run before most helpers because it sets list and screen, and
 * PhonePlatform.Pump follows posted work so the UI thread has settled before any assertion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Akavache;
using Newtonsoft.Json;
using Plugin.Connectivity;
using ScreenHost;
using Syncfusion.ListView.XForms;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TorsaTo.Tests
{
    /// <summary>
    /// Putting the class in the App collection makes xUnit run these tests one after another with
    /// one AppSession fixture. They need that because they share static state such as
    /// LocalRepository, App.Token and the connectivity flag.
    /// </summary>
    [Collection("App")]
    public class JobCardTests
    {
        // Seed records: employees, a team and a client location.
        const string Tech = "e1000000-000a-4000-8000-000000000001", Sipho = "e1000000-000a-4000-8000-000000000003",
            Lerato = "e1000000-000a-4000-8000-000000000004", Maintenance = "7ea30000-000a-4000-8000-000000000002",
            Loop = "10c00000-000a-4000-8000-000000000001";
        /// <summary>
        /// One static client serves every test, and Send builds a fresh request message for each
        /// call.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        private readonly AppSession session;
        /// <summary>
        /// Set by SignIn and null until then, so every helper that renders or acts on controls
        /// needs SignIn first.
        /// </summary>
        private Screen screen;
        private JobCardListPage list;

        public JobCardTests(AppSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Reads the list page's binding context on every access rather than keeping it.
        /// </summary>
        private JobCardViewModel JobCards => (JobCardViewModel)list.BindingContext;

        /// <summary>
        /// Valid only while the top page is a NavigationPage showing a JobCardTabbedDetailPage;
        /// otherwise one of the casts throws.
        /// </summary>
        private JobCardTabbedDetailPage Detail => (JobCardTabbedDetailPage)((NavigationPage)PhonePlatform.TopPage()).CurrentPage;

        private void SignIn()
        {
            session.StartApp();
            // After sign-in the main page must be a MasterDetailPage whose detail NavigationPage
            // shows the job card list. The chain of casts throws if sign-in lands anywhere else,
            // for example back on the login page.
            list = (JobCardListPage)((NavigationPage)((MasterDetailPage)session.SignIn()).Detail).CurrentPage;
            screen = new Screen();
        }

        /// <summary>
        /// Single throws when no status, or more than one, has that description, so a mistyped
        /// status fails at once.
        /// </summary>
        private static Guid Status(string description) => LocalRepository.StatusList.Single(s => s.StatusDescription == description).Oid;

        /// <summary>
        /// String form of the status, for comparing with the Status field of the service's JSON
        /// rows.
        /// </summary>
        private static string Id(string status) => Status(status).ToString();

        /// <summary>A job card of the signed-in user made on the service, with its assignees, loaded into the list.</summary>
        private JobCard NewCard(DateTime booked, double hours = 1, string location = Loop, params string[] employees)
        {
            // The oid is chosen here so the card can be found again both in the reloaded list and
            // on the service.
            var oid = Guid.NewGuid();
            // Every card starts as Not Started and ends hours after booked; for example, booked at
            // 9:00 with hours 1 ends at 10:00.
            Send(HttpMethod.Post, "JobCards", new { Oid = oid, User = App.CurrentUser.Oid, ClientFirstName = "Zandile", ClientLastName = "Xabanisa", ClientCompany = "Quokka Works",
                JobType = "70b70000-000a-4000-8000-000000000003", JobCardLocation = location, Status = Status("Not Started"), BookedTime = booked, BookedTimeEnd = booked.AddHours(hours) });
            // Each assignee gets its own TeamEmployees row linking the employee id to the card.
            foreach (var employee in employees)
            {
                Send(HttpMethod.Post, "TeamEmployees", new { Oid = Guid.NewGuid(), JobCard = oid, Employee = employee });
            }
            // Reloading and pumping pulls the new card into the list; the Single below throws
            // unless exactly one loaded card has the oid.
            JobCards.ExecuteLoadJobCardsCommand();
            PhonePlatform.Pump();
            return JobCards.JobCards.Single(j => j.Oid == oid);
        }

        private string Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, $"{session.ApiAddress}/api/{path}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
            // A request without a body carries no content, as for the GET in Rows.
            request.Content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Blocks on the synchronous send and returns the body whatever the status code, so a
            // refused write shows up only in later reads of the service and never as an exception
            // here.
            return Http.Send(request).Content.ReadAsStringAsync().Result;
        }

        /// <summary>The service's rows of a collection whose field holds the oid.</summary>
        private List<JsonNode> Rows(string collection, string field, Guid oid) =>
            JsonNode.Parse(Send(HttpMethod.Get, collection)).AsArray().Where(r => (string)r[field] == oid.ToString()).ToList();

        /// <summary>
        /// Single fails if the card was never saved or appears twice.
        /// </summary>
        private JsonNode Saved(Guid oid) => Rows("JobCards", "Oid", oid).Single();

        /// <summary>Runs a screen command on the control whose line on the screen holds the text.</summary>
        private string Act(string verb, string text, string arg = "")
        {
            // Control lines on the rendered screen start with a number followed by a space, and
            // the first such line holding the text is taken. For example, the line "  7 [Job
            // status] Not Started" with verb pick and argument On Hold sends "pick 7 On Hold".
            var line = screen.Render().Split('\n').First(l => Regex.IsMatch(l, @"^\s*\d+ ") && l.Contains(text));
            return screen.Do($"{verb} {line.Trim().Split(' ')[0]} {arg}");
        }

        private void Popup(JobCard card, string button)
        {
            // Tapping the row opens its popup of actions, and the pump lets the popup render
            // before its button is looked up by text.
            list.FindByName<SfListView>("JobCardListView").TapItem(JobCards.JobCards.Single(j => j.Oid == card.Oid));
            PhonePlatform.Pump();
            Act("tap", button);
        }

        private void FillNewCard(string jobType, DateTime booked)
        {
            Act("tap", "add_button");
            Act("type", "[Client Search]", "Botha");
            Act("pick", "[Client Search]", "Pieter Botha");
            // A null jobType also skips the location, so the save validation finds both fields
            // empty.
            if (jobType != null)
            {
                Act("pick", "[Location Search]", "Loop");
                Act("pick", "[Type of work]", jobType);
            }
            // Start and end both take the booked day and the end time is one hour later, so a 9:00
            // booking saves as 9:00 to 10:00.
            Detail.FindByName<DatePicker>("BookedDate").Date = Detail.FindByName<DatePicker>("BookedDateEnd").Date = booked.Date;
            Detail.FindByName<TimePicker>("BookedTime").Time = booked.TimeOfDay;
            Detail.FindByName<TimePicker>("BookedTimeEnd").Time = booked.TimeOfDay.Add(TimeSpan.FromHours(1));
        }

        [Fact]
        public void ListShowsOpenCardsNewestFirstAndOnePullLoadsThemOnce()
        {
            SignIn();
            Assert.NotEmpty(JobCards.JobCards);
            // The loaded list must already be ordered by booked time, newest first.
            Assert.Equal(JobCards.JobCards.OrderByDescending(j => j.BookedTime), JobCards.JobCards);
            // Pumping before the listener is attached lets any load started by sign-in finish, so
            // that load is not counted.
            PhonePlatform.Pump();
            int loads = 0;
            // Counts finished System.Net.Http activities whose full URL contains /JobCards/open;
            // Interlocked keeps the count right if activities stop on other threads.
            using var listener = new ActivityListener
            {
                ShouldListenTo = s => s.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> o) => ActivitySamplingResult.AllData,
                ActivityStopped = a => Interlocked.Add(ref loads, (a.GetTagItem("url.full") as string)?.Contains("/JobCards/open") == true ? 1 : 0),
            };
            ActivitySource.AddActivityListener(listener);
            Act("refresh", "list");
            // Exactly one request shows the pull neither skipped the load nor repeated it.
            Assert.Equal(1, loads);
        }

        [Theory]
        [InlineData(nameof(JobCard.JobCardNumber))]
        [InlineData(nameof(JobCard.ClientFirstName))]
        [InlineData(nameof(JobCard.ClientLastName))]
        [InlineData(nameof(JobCard.ClientCompany))]
        public void SearchFindsACardByNumberNameOrCompanyAndClearingRestoresTheList(string field)
        {
            SignIn();
            var card = NewCard(new DateTime(2031, 1, 2, 9, 0, 0));
            // The field's value is upper-cased so the search is also shown to ignore case.
            var term = ((string)typeof(JobCard).GetProperty(field).GetValue(card)).ToUpperInvariant();
            Act("type", "search", term);
            var found = list.FindByName<SfListView>("JobCardListView").ItemsSource.Cast<JobCard>().ToList();
            Assert.Contains(card, found);
            // Every result must hold the term in at least one of the four searched fields.
            Assert.All(found, j => Assert.Contains(term, $"{j.JobCardNumber}|{j.ClientFirstName}|{j.ClientLastName}|{j.ClientCompany}", StringComparison.OrdinalIgnoreCase));
            // Typing with no argument clears the search box.
            Act("type", "search");
            JobCards.ExecuteLoadJobCardsCommand();
            PhonePlatform.Pump();
            // After the clear and a reload, the list view must be bound again to the view model's
            // own collection rather than to a filtered copy.
            Assert.Same(JobCards.JobCards, list.FindByName<SfListView>("JobCardListView").ItemsSource);
        }

        [Fact]
        public void NewCardIsSavedWithDefaultStatusBookingCreatorAndChecklists()
        {
            SignIn();
            FillNewCard("Service", new DateTime(2031, 2, 3, 9, 0, 0));
            // The new card already has its oid while the detail page is open, so it is read before
            // saving.
            var oid = ((JobCardDetailViewModel)Detail.BindingContext).JobCard.Oid;
            Act("tap", "Save");
            var card = Saved(oid);
            Assert.Equal(Id("Not Started"), (string)card["Status"]);
            Assert.Equal((new DateTime(2031, 2, 3, 9, 0, 0), new DateTime(2031, 2, 3, 10, 0, 0)), ((DateTime)card["BookedTime"], (DateTime)card["BookedTimeEnd"]));
            // Saving a new card must also create a TeamEmployees row for the Tech employee.
            Assert.Contains(Rows("TeamEmployees", "JobCard", oid), t => (string)t["Employee"] == Tech);
            var checklists = Rows("JobCardChecklists", "JobCard", oid);
            // Exactly two checklists are created, compared in sorted order, and the next line
            // requires each to carry at least one item.
            Assert.Equal(new[] { "Service Report", "Site Safety" }, checklists.Select(c => (string)c["Description"]).OrderBy(d => d));
            Assert.All(checklists, c => Assert.NotEmpty(c["JobCardChecklistItem"].AsArray()));
            Assert.Contains(JobCards.JobCards, j => j.Oid == oid);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void NewCardWithoutJobTypeAndLocationShowsTheMessagesAndCancelLeavesNothing()
        {
            SignIn();
            FillNewCard(null, new DateTime(2031, 2, 4, 9, 0, 0));
            var page = Detail;
            Act("tap", "Save");
            // The same page still being on top shows the save was refused.
            Assert.Same(page, Detail);
            Assert.Equal("job type is required", page.FindByName<Label>("JobCardDetailViewModel_JobTypeError").Text);
            Assert.Equal("job location is required", page.FindByName<Label>("JobCardDetailViewModel_JobCardLocationError").Text);
            var oid = ((JobCardDetailViewModel)page.BindingContext).JobCard.Oid;
            // Nothing reached the service, and Cancel must then also drop any assignee rows the
            // page had added locally.
            Assert.Empty(Rows("JobCards", "Oid", oid));
            Act("tap", "Cancel");
            Assert.DoesNotContain(LocalRepository.JobCardTeamEmployeeList, t => t.JobCard == oid);
        }

        [Fact]
        public void ViewedCardShowsItsHeaderAndSavedChangesReachTheService()
        {
            SignIn();
            var card = NewCard(new DateTime(2031, 3, 1, 9, 0, 0));
            Popup(card, "View Job");
            // The viewed card must show its seeded job type, both picker titles, and a booked date
            // that cannot be edited.
            var (jobType, status) = (Detail.FindByName<Picker>("JobTypePicker"), Detail.FindByName<Picker>("StatusPicker"));
            Assert.Equal(("Inspection", "Type of work", "Job status"), ((string)jobType.SelectedItem, jobType.Title, status.Title));
            Assert.False(Detail.FindByName<DatePicker>("BookedDate").IsEnabled);
            // Pickers whose choice is cleared (their items reset) leave the card's values alone.
            PhonePlatform.Post(() => jobType.SelectedIndex = status.SelectedIndex = -1);
            PhonePlatform.Pump();
            Assert.Empty(PhonePlatform.Errors);
            Act("pick", "[Job status]", "On Hold");
            Act("type", "[Notes]", "Gate code 1234");
            Act("type", "[Resolution]", "Waiting for parts");
            Act("tap", "Save");
            var saved = Saved(card.Oid);
            Assert.Equal((Id("On Hold"), "Gate code 1234", "Waiting for parts"), ((string)saved["Status"], (string)saved["Notes"], (string)saved["Resolution"]));
            // The job type picker was cleared above, yet the saved card keeps its original type.
            Assert.Equal(card.JobType.ToString(), (string)saved["JobType"]);
            // The list row takes the colour of its new status from the status list.
            Assert.Equal(LocalRepository.StatusList.Single(s => s.StatusDescription == "On Hold").Color, JobCards.JobCards.Single(j => j.Oid == card.Oid).StatusColor);
        }

        [Theory]
        [InlineData(false, "Resolution is required when completing a job")]
        [InlineData(true, "Please complete all checklists before saving")]
        public void CompletingWithoutResolutionOrWithAnOpenChecklistIsRefused(bool openChecklist, string message)
        {
            SignIn();
            var card = NewCard(new DateTime(2031, 3, 2, 9, 0, 0));
            // Neither case sets a resolution; adding an open checklist on the service makes the
            // checklist message the one shown instead of the resolution message.
            if (openChecklist)
            {
                Send(HttpMethod.Post, "JobCardChecklists", new { Oid = Guid.NewGuid(), JobCard = card.Oid, Description = "Site Safety", Status = Status("Not Started") });
            }
            Popup(card, "View Job");
            Act("pick", "[Job status]", "Completed");
            Act("tap", "Save");
            Assert.Equal(message, Detail.FindByName<Label>("ValidationHeader").Text);
            // The refused save leaves the service's status unchanged.
            Assert.Equal(Id("Not Started"), (string)Saved(card.Oid)["Status"]);
        }

        [Fact]
        public void AssigneesAddedAndRemovedReachTheServiceAndAnOverlapShowsTheConflictAlert()
        {
            SignIn();
            // The first card holds its employee from 8:00 to 12:00, which encloses the second
            // card's 9:00 to 10:00. Adding that employee to the second card must therefore raise
            // the conflict alert.
            NewCard(new DateTime(2031, 4, 1, 8, 0, 0), 4, Loop, Lerato);
            var card = NewCard(new DateTime(2031, 4, 1, 9, 0, 0), 1, Loop, Sipho);
            Popup(card, "View Job");
            // Picking a name that is on the card takes it off; Sipho is taken off and put back.
            foreach (var name in new[] { "Sipho", "Lerato", "Maintenance", "Anna", "Anna", "Sipho" })
            {
                Act("pick", "[Team / Employee Search]", name);
            }
            Act("tap", "Save");
            // Each row names either an employee or a team, so the two fields are merged into one
            // id.
            var assigned = Rows("TeamEmployees", "JobCard", card.Oid).Select(t => (string)t["Employee"] ?? (string)t["Team"]);
            // The name picked twice is added and then removed, so it is absent. Tech is expected
            // along with the team, the other card's employee and the employee taken off and put
            // back.
            Assert.Equal(new[] { Maintenance, Tech, Lerato, Sipho }.OrderBy(a => a), assigned.OrderBy(a => a));
            Assert.Contains(PhonePlatform.Dialogs, d => d is AlertArguments a && a.Title == "Notice: Job Conflict");
        }

        [Fact]
        public void CancelFromTheRowPopupCancelsTheCardOnTheService()
        {
            SignIn();
            var card = NewCard(new DateTime(2031, 5, 1, 9, 0, 0));
            // With the service down the cancel fails, and it must show an Error alert.
            using (AppSession.ServiceDown())
            {
                Popup(card, "Cancel Job");
            }
            var error = PhonePlatform.Dialogs.OfType<AlertArguments>().Single(a => a.Title == "Error");
            // Removing the alert and setting its result answers it as a tap would, letting the
            // waiting code go on.
            PhonePlatform.Dialogs.Remove(error);
            error.SetResult(true);
            PhonePlatform.Pump();
            // The failed cancel left the card's status alone, so the second attempt below is a
            // real retry.
            Assert.Equal(Id("Not Started"), (string)Saved(card.Oid)["Status"]);
            Popup(card, "Cancel Job");
            Assert.Equal(Id("Cancelled"), (string)Saved(card.Oid)["Status"]);
            // A cancelled card must also leave the open list.
            Assert.DoesNotContain(JobCards.JobCards, j => j.Oid == card.Oid);
        }

        [Fact]
        public void StartAndFinishLogTimeAndMarkTheCardOpenedThenClosed()
        {
            SignIn();
            var card = NewCard(new DateTime(2031, 6, 1, 9, 0, 0));
            // A right swipe on the row opens the time log page; it is cancelled so the popup path
            // is tested next.
            list.FindByName<SfListView>("JobCardListView").SwipeItem(card, Syncfusion.ListView.XForms.SwipeDirection.Right);
            PhonePlatform.Pump();
            Assert.IsType<JobCardTimeLogDetailPage>(((NavigationPage)PhonePlatform.TopPage()).CurrentPage);
            Act("tap", "Cancel");
            Popup(card, "Start");
            Act("pick", "[Status]", "In Progress");
            Act("tap", "Save");
            // Starting writes one open log and marks the card opened with the picked status.
            Assert.True((bool)Rows("JobCardTimeLogs", "JobCard", card.Oid).Single()["InProgress"]);
            Assert.Equal((Id("In Progress"), true), ((string)Saved(card.Oid)["Status"], (bool)Saved(card.Oid)["Opened"]));
            Popup(card, "Finish");
            // Finish is cancelled once and then repeated, so a cancelled finish must not close the
            // log.
            Act("tap", "Cancel");
            Popup(card, "Finish");
            Act("pick", "[End Status]", "On Hold");
            Act("tap", "Save");
            // Single shows the finish updated the same log row rather than adding a second one.
            var log = Rows("JobCardTimeLogs", "JobCard", card.Oid).Single();
            Assert.Equal((false, Id("On Hold")), ((bool)log["InProgress"], (string)log["EndStatus"]));
            Assert.Equal((Id("On Hold"), false), ((string)Saved(card.Oid)["Status"], (bool)Saved(card.Oid)["Opened"]));

            // A log whose card is no longer in the cached list is still recorded, with no error.
            var other = new JobCardTimeLog { Oid = Guid.NewGuid(), JobCard = Guid.NewGuid(), User = App.CurrentUser.Oid, Status = Status("In Progress"), InProgress = true, StartDate = DateTime.Now };
            // The log's JobCard is a fresh oid that matches no loaded card.
            PhonePlatform.Run(() => JobCards.CreateJobCardTimeLog(other));
            Assert.Single(Rows("JobCardTimeLogs", "Oid", other.Oid));
            Assert.DoesNotContain(PhonePlatform.Dialogs, d => d is AlertArguments a && a.Title == "Error");
        }

        [Fact]
        public void AWorkOrderIdOpensItsCard()
        {
            SignIn();
            // JC-1001 is a card from the seed data.
            var card = JobCards.JobCards.Single(j => j.JobCardNumber == "JC-1001");
            // Building the detail page from the oid string must load that card, as a work order
            // link would.
            PhonePlatform.Post(() => Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new JobCardTabbedDetailPage(card.Oid.ToString()))));
            PhonePlatform.Pump();
            Assert.Equal(card.Oid, ((JobCardDetailViewModel)Detail.BindingContext).JobCard.Oid);
            // The card number must appear on the rendered screen as a quoted value.
            Assert.Contains("\"JC-1001\"", screen.Render());
            Assert.Empty(PhonePlatform.Errors);
        }

        [Theory]
        [InlineData(null, "27 Marine Drive, Paarden Eiland, Cape Town, 7405", "[map] open -33.9103,18.4692 mode Transit")]
        [InlineData("10c00000-000a-4000-8000-0000000000ff", null, "")]
        public void NavigateOpensTheMapOfThePickedLocationOnlyForAnAddressItFinds(string unknownLocation, string picked, string opened)
        {
            SignIn();
            // A null unknownLocation uses a seeded card; otherwise a new card points at a location
            // id the app does not hold.
            var card = unknownLocation == null ? JobCards.JobCards.Single(j => j.JobCardNumber == "JC-1001") : NewCard(new DateTime(2031, 7, 1, 9, 0, 0), 1, unknownLocation);
            Popup(card, "View Job");
            if (picked != null)
            {
                Act("type", "[Location Search]", "Marine");
                Act("pick", "[Location Search]", picked);
            }
            // Console output is captured because opening the map is printed there, and the
            // expected text is matched from the [map] tag onward.
            var (output, printed) = (Console.Out, new StringWriter());
            Console.SetOut(printed);
            Act("tap", "Navigate");
            Console.SetOut(output);
            // An empty expectation means no map line was printed at all, because no address was
            // found for the location.
            Assert.Equal(opened, Regex.Match(printed.ToString(), @"\[map\].*").Value.Trim());
            Assert.Empty(PhonePlatform.Errors);
        }

        [Theory]
        [InlineData(11, 12, true)]
        [InlineData(8, 9, true)]
        [InlineData(8, 12, true)]
        [InlineData(11.25, 12, false)]
        public void BookingConflictCountsBoundsAndBookingsThatEncloseOrAreEnclosed(double start, double end, bool conflict)
        {
            // Only the app is started, without sign-in, because the view model is built directly.
            session.StartApp();
            var jobCards = new JobCardViewModel();
            var day = new DateTime(2031, 8, 1);
            var other = new JobCard { Oid = Guid.NewGuid(), BookedTime = day.AddHours(start), BookedTimeEnd = day.AddHours(end) };
            // The card is booked from 9:00 to 11:00. The cases 11 to 12 and 8 to 9 touch its end
            // and start, 8 to 12 encloses it, and 11.25 to 12 starts a quarter hour after it ends,
            // so only that last case is free.
            var card = new JobCard { Oid = Guid.NewGuid(), BookedTime = day.AddHours(9), BookedTimeEnd = day.AddHours(11) };
            jobCards.JobCards.Add(other);
            // The other card's only assignee is the same employee, so the check has to compare the
            // two bookings.
            LocalRepository.JobCardTeamEmployeeList.Add(new TeamEmployee { Oid = Guid.NewGuid(), JobCard = other.Oid, Employee = Guid.Parse(Lerato) });
            int alerts = 0;
            // The alert is counted through MessagingCenter, and unsubscribing right after stops
            // later tests from counting into this one.
            MessagingCenter.Subscribe<JobCardViewModel>(this, "DisplayConflictAlert", s => alerts++);
            jobCards.NotifyIfBookingConflict(new TeamEmployee { JobCard = card.Oid, Employee = Guid.Parse(Lerato) }, card);
            MessagingCenter.Unsubscribe<JobCardViewModel>(this, "DisplayConflictAlert");
            // Comparing with alerts == 1 also fails the test if the alert is sent twice.
            Assert.Equal(conflict, alerts == 1);
        }

        [Theory]
        [InlineData("Completed", "Completed", true)]
        [InlineData("Completed", "Not Started", false)]
        [InlineData("Completed", null, false)]
        [InlineData("In Progress", "Not Started", true)]
        [InlineData(null, "Not Started", true)]
        public void ChecklistsMustBeCompletedOnlyWhenTheCardIs(string cardStatus, string checklistStatus, bool valid)
        {
            SignIn();
            // A card status of null stands for one the status list does not hold.
            var viewModel = new JobCardDetailViewModel(new JobCard { Oid = Guid.NewGuid(), Status = cardStatus == null ? Guid.NewGuid() : Status(cardStatus) });
            PhonePlatform.Pump();
            // Every card gets a Completed checklist plus one of the given status, where a null
            // status adds a checklist whose status is unknown.
            foreach (var status in new[] { "Completed", checklistStatus })
            {
                var oid = status == null ? Guid.NewGuid() : Status(status);
                LocalRepository.JobCardChecklistsFull.Add(new JobCardChecklist { Oid = Guid.NewGuid(), JobCard = viewModel.JobCard.Oid, Status = oid });
            }
            // For example, a Completed card with a Not Started checklist is invalid, while an
            // in-progress card or one of unknown status is valid with the same checklist.
            Assert.Equal(valid, viewModel.ValidateChecklists());
        }

        [Theory]
        [InlineData("Completed", null, false)]
        [InlineData("Completed", "Replaced the fan", true)]
        [InlineData("On Hold", null, true)]
        public void ResolutionIsRequiredOnlyForACompletedStatus(string status, string resolution, bool valid)
        {
            SignIn();
            var viewModel = new JobCardDetailViewModel(new JobCard { Oid = Guid.NewGuid(), StatusDescription = status, Resolution = resolution });
            // A missing resolution fails only the Completed case; On Hold passes without one.
            Assert.Equal(valid, new JobCardValidation().IsValid(viewModel));
        }

        [Fact]
        public void OfflineCreateAndUpdateAreQueuedUnderTheirUrlsAndBlockOnlineSaves()
        {
            SignIn();
            // With the reported connection off, saves go to the local cache queue instead of the
            // service.
            CrossConnectivity.Current.IsConnected = false;
            FillNewCard("Service", new DateTime(2031, 9, 1, 9, 0, 0));
            var oid = ((JobCardDetailViewModel)Detail.BindingContext).JobCard.Oid;
            Act("tap", "Save");
            // Wait blocks on the cache's observable; each queued create is mapped to its URL.
            var queued = BlobCache.LocalMachine.GetAllObjects<CachedObject>().Wait().Where(c => c.Operation == CacheOperation.Create).Select(c => c.Url);
            // Superset requires the queued URLs to include these four create endpoints, one for
            // the card and one for each kind of row saved with it.
            Assert.Superset(new HashSet<string> { "/JobCards", "/TeamEmployees", "/JobCardChecklists", "/JobCardChecklistItems" }, queued.ToHashSet());
            var card = JobCards.JobCards.Single(j => j.Oid == oid);
            Popup(card, "View Job");
            Act("tap", "Save");
            // The offline update is stored under the card's oid as key, with a URL naming that
            // card.
            Assert.Equal($"/JobCards/{oid}", BlobCache.LocalMachine.GetObject<CachedObject>(oid.ToString()).Wait().Url);
            CrossConnectivity.Current.IsConnected = true;
            Popup(card, "View Job");
            Act("tap", "Save");
            // Back online, a save is refused with the sync message while cached data waits, and
            // the next line shows the card never reached the service.
            Assert.Contains(PhonePlatform.Dialogs, d => d is AlertArguments a && a.Title.StartsWith("Cached data needs to be synced"));
            Assert.Empty(Rows("JobCards", "Oid", oid));
        }
    }
}
