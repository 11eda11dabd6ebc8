/*
 * Exercises sign-in, the side menu, switching between online and offline, and the offline sync
 * queue through the shared AppSession fixture. Helpers reach into the running MainPage: Choose
 * selects a menu item, Tap clicks a button found by walking the logical tree, Answer completes the
 * top alert, and Queued asks CacheHelper whether data is still cached. Every touch is posted to
 * the UI thread and pumped until idle, so assertions see the state after the app settles. Server
 * reads the web service directly with the app's token to check what actually arrived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using Akavache;
using Plugin.Connectivity;
using ScreenHost;
using TorsaTo.Helpers;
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
    /// The shared App collection runs these tests one at a time, because App, LocalRepository and
    /// the connectivity flag are static and carry over between tests.
    /// </summary>
    [Collection("App")]
    public class SessionTests
    {
        private readonly AppSession session;

        public SessionTests(AppSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Valid only after a successful sign-in; the cast throws while the login page is the main
        /// page.
        /// </summary>
        private static MainPage Main => (MainPage)Application.Current.MainPage;

        private static Page Shown => ((NavigationPage)Main.Detail).CurrentPage;

        /// <summary>
        /// Resolved through DependencyService on each access, so it is whatever data store the app
        /// registered.
        /// </summary>
        private static IZendeRexDataStore Store => DependencyService.Get<IZendeRexDataStore>();

        private static ListView Menu => ((MenuPage)Main.Master).FindByName<ListView>("ListViewMenu");

        private static IEnumerable<string> MenuTitles => Menu.ItemsSource.Cast<HomeMenuItem>().Select(i => i.Title);

        /// <summary>Starts work on the main thread as a touch would, and lets the app run until it is idle (or waits on a dialog).</summary>
        private static void Do(Action touch)
        {
            // Posting and then pumping keeps the touch on the UI thread and returns only once the
            // app has no queued work left.
            PhonePlatform.Post(touch);
            PhonePlatform.Pump();
        }

        /// <summary>Taps the side-menu item with this title.</summary>
        private static void Choose(string title)
        {
            // Single throws when the menu has no item with the title, for example the Go Online or
            // Go Offline item in its other state.
            Do(() => Menu.SelectedItem = Menu.ItemsSource.Cast<HomeMenuItem>().Single(i => i.Title == title));
        }

        private static void Tap(Page page, string text)
        {
            // Single throws when no button, or more than one, in the page's logical tree carries
            // the text.
            Do(() => Walk(page).OfType<Button>().Single(b => b.Text == text).SendClicked());
        }

        private static IEnumerable<Element> Walk(Element element)
        {
            // Depth first, each element before its children, over the logical children rather than
            // the visual tree.
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Walk));
        }

        /// <summary>Answers the alert on top with its first button; returns "title: message".</summary>
        private static string Answer()
        {
            // Last takes the most recently shown alert.
            var alert = PhonePlatform.Dialogs.OfType<AlertArguments>().Last();
            // The alert is removed before it is answered so that later checks of Dialogs see only
            // unanswered ones, and the pump lets the code that awaited it continue.
            PhonePlatform.Dialogs.Remove(alert);
            alert.SetResult(true);
            PhonePlatform.Pump();
            // The result reads, for example, "No Connection: Your device is not online. Please go
            // online and try again".
            return alert.Title + ": " + alert.Message;
        }

        private static bool Queued()
        {
            return PhonePlatform.Run(CacheHelper.IsDataCached);
        }

        /// <summary>What the web service holds in a collection, read with the app's token.</summary>
        private string Server(string collection)
        {
            // A fresh client per call; Result blocks until the whole collection comes back as raw
            // JSON text, which callers search by substring.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
            return http.GetStringAsync(session.ApiAddress + "/api/" + collection).Result;
        }

        private static JobCard Card(string number)
        {
            // First throws when no cached card has the number.
            return LocalRepository.JobCardList.First(j => j.JobCardNumber == number);
        }

        [Fact]
        public void SignInOnlineShowsTheJobCardList()
        {
            session.StartApp();
            // A wrong password leaves the login page in place with its error label set.
            var refused = session.SignIn(password: "wrong");
            Assert.Equal("Login failed", refused.FindByName<Label>("ErrorMessage").Text);

            var page = session.SignIn();
            Assert.IsType<MainPage>(page);
            Assert.Equal("Menu", Main.Master.Title);
            Assert.IsType<JobCardListPage>(Shown);
            Assert.Contains(LocalRepository.JobCardList, j => j.JobCardNumber == "JC-1001");
            Assert.True(LocalRepository.IsOnline);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void SignInOfflineLetsTheStoredUserInWithTheCachedLists()
        {
            session.StartApp();
            session.SignIn();
            Choose("Logout");
            // Cutting the connection and emptying the in-memory list make the next sign-in rely
            // only on what the device stored.
            CrossConnectivity.Current.IsConnected = false;
            LocalRepository.JobCardList = new ObservableCollection<JobCard>();

            // The stored password is matched with case, so the upper-case form is refused and the
            // login page stays.
            Assert.IsType<LoginPage>(session.SignIn(password: "SECRET1"));
            Assert.IsType<MainPage>(session.SignIn());
            Assert.False(LocalRepository.IsOnline);
            Assert.Contains("Go Online", MenuTitles);
            // The list is restored from the device's cache even though it was emptied above.
            Assert.Contains(LocalRepository.JobCardList, j => j.JobCardNumber == "JC-1001");
        }

        [Fact]
        public void SignInOfflineWithNothingStoredSaysTheDeviceIsNotConnected()
        {
            session.StartApp();
            // With no earlier sign-in, nothing is stored to check the offline credentials against.
            CrossConnectivity.Current.IsConnected = false;
            var login = session.SignIn();
            Assert.Equal("Login failed", login.FindByName<Label>("ErrorMessage").Text);
            Assert.Contains(PhonePlatform.Dialogs.OfType<AlertArguments>(), a => a.Message.StartsWith("Your device is not connected"));
        }

        [Fact]
        public void SideMenuOpensEachScreen()
        {
            session.StartApp();
            session.SignIn();
            // Each menu title maps to the page type the detail pane must show; Job Cards comes
            // last so the run ends back on the list.
            var screens = new Dictionary<string, Type>
            {
                ["Clients"] = typeof(ClientsPage),
                ["Equipment"] = typeof(EquipmentPage),
                ["Stock Take"] = typeof(StockTakeListPage),
                ["Inventory Movement"] = typeof(MassInventoryMovementListPage),
                ["Sync Data"] = typeof(SyncDataPage),
                ["Change Company"] = typeof(ChangeDatabasePage),
                ["Job Cards"] = typeof(JobCardListPage),
            };
            foreach (var screen in screens)
            {
                Choose(screen.Key);
                Assert.IsType(screen.Value, Shown);
            }
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void ChangeCompanyShowsTheChosenDatabasesJobCards()
        {
            session.StartApp();
            session.SignIn();
            Choose("Change Company");
            var page = (ChangeDatabasePage)Shown;
            var picker = page.FindByName<Picker>("Database");
            // An online sign-in listed two databases for this user.
            Assert.Equal(new[] { "AcmeField", "BetaServices" }, picker.Items);
            picker.SelectedItem = "BetaServices";
            Tap(page, "Change");

            // Changing database reloads the job cards from the chosen one, so only that database's
            // cards remain.
            Assert.IsType<JobCardListPage>(Shown);
            Assert.Contains(LocalRepository.JobCardList, j => j.JobCardNumber == "JC-5001");
            Assert.DoesNotContain(LocalRepository.JobCardList, j => j.JobCardNumber == "JC-1001");
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void ChangeCompanyStaysOpenAfterAnOfflineSignIn()
        {
            session.StartApp();
            session.SignIn();
            Choose("Logout");
            // As after a restart of the app: only an online sign-in lists the databases.
            App.clientApplications = null;
            CrossConnectivity.Current.IsConnected = false;
            session.SignIn();
            Choose("Change Company");
            var page = Assert.IsType<ChangeDatabasePage>(Shown);
            Assert.Empty(page.FindByName<Picker>("Database").Items);
            // With no database listed or picked, Change must keep the page open and throw nothing.
            Tap(page, "Change");
            Assert.Same(page, Shown);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void GoOfflineAndOnlineFlipsTheModeAndItsTitle()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            Assert.False(LocalRepository.IsOnline);

            CrossConnectivity.Current.IsConnected = false;
            // Go Online is refused while the device reports no connection, and the mode stays
            // offline.
            Choose("Go Online");
            Assert.Equal("No Connection: Your device is not online. Please go online and try again", Answer());
            Assert.False(LocalRepository.IsOnline);

            CrossConnectivity.Current.IsConnected = true;
            Choose("Go Online");
            Assert.True(LocalRepository.IsOnline);
            // Going online turns the menu item back into Go Offline without showing any dialog.
            Assert.Contains("Go Offline", MenuTitles);
            Assert.Empty(PhonePlatform.Dialogs);
        }

        [Fact]
        public void GoOnlineWithTheServiceDownSaysItCannotConnect()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            // The device stays connected while the service is unreachable, which must give a
            // different message from having no network.
            using (AppSession.ServiceDown())
            {
                Choose("Go Online");
            }
            Assert.Equal("No Connection: Cannot connect to the ZendeRex API, please try again later", Answer());
            Assert.False(LocalRepository.IsOnline);
            Assert.Empty(PhonePlatform.Errors);
        }

        [Fact]
        public void SyncSendsEveryChangeMadeOffline()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            var card = Card("JC-1002");
            // Unique values let the server checks below find exactly these changes.
            card.PolicyNumber = "P-" + Guid.NewGuid().ToString("N");
            var note = new JobCardNote { Oid = Guid.NewGuid(), JobCard = card.Oid, Description = "Offline " + Guid.NewGuid(), DateTime = DateTime.Now };
            // Both writes happen while offline, so each is queued rather than sent.
            PhonePlatform.Run(async () =>
            {
                await Store.AddNoteAsync(note);
                await Store.UpdateJobCardAsync(card);
            });
            Choose("Go Online");
            // Going online with queued changes shows a warning that the data needs syncing.
            Assert.StartsWith("Data needs to be synced", Answer());

            Choose("Sync Data");
            var page = (SyncDataPage)Shown;
            Tap(page, "Sync");
            // The result label logs each replayed entry as its operation and type, with Success on
            // the next line, and ends with Sync Completed.
            var log = page.FindByName<Label>("ResultLabel").Text;
            Assert.Contains("Creating JobCardNote \nSuccess", log);
            Assert.Contains("Updating JobCard \nSuccess", log);
            Assert.EndsWith("Sync Completed", log);
            Assert.False(Queued());
            Assert.Contains(note.Description, Server("JobCardNotes"));
            Assert.Contains(card.PolicyNumber, Server("JobCards"));

            // With the queue empty, online saves go straight through again.
            card.PolicyNumber += "-online";
            PhonePlatform.Run(() => Store.UpdateJobCardAsync(card));
            Assert.Contains(card.PolicyNumber, Server("JobCards"));
        }

        [Fact]
        public void SyncSendsTheOtherChangesPastAnEntryWhoseTypeIsUnknown()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            var note = new JobCardNote { Oid = Guid.NewGuid(), JobCard = Card("JC-1002").Oid, Description = "Offline " + Guid.NewGuid(), DateTime = DateTime.Now };
            PhonePlatform.Run(async () =>
            {
                await Store.AddNoteAsync(note);
                // This entry has no Object and no ObjectType, and it is queued next to the note.
                await BlobCache.LocalMachine.InsertObject(Guid.NewGuid().ToString(), new CachedObject { Oid = Guid.NewGuid(), Operation = CacheOperation.Create, Url = "/JobCardNotes" });
            });
            Choose("Go Online");
            Answer();

            Choose("Sync Data");
            Tap(Shown, "Sync");
            // The note still reaches the service, while the unusable entry stays queued.
            Assert.Contains(note.Description, Server("JobCardNotes"));
            Assert.True(Queued());
        }

        [Fact]
        public void DeleteCachedDataEmptiesTheQueueAndSyncWaitsForTheNetwork()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            // One update is queued while offline, then the network is cut so the sync cannot run.
            PhonePlatform.Run(() => Store.UpdateJobCardAsync(Card("JC-1001")));
            CrossConnectivity.Current.IsConnected = false;
            Choose("Sync Data");
            var page = (SyncDataPage)Shown;
            Tap(page, "Sync");
            Assert.StartsWith("No Connection: You cannot sync data while offline", Answer());
            Assert.True(Queued());

            // Delete Cached Data asks for confirmation, and Answer accepts it with the first
            // button.
            Tap(page, "Delete Cached Data");
            Assert.StartsWith("Confirmation: Would you like to delete any unsynchronised data", Answer());
            Assert.Equal("Cache Deleted", page.FindByName<Label>("ResultLabel").Text);
            Assert.False(Queued());
        }

        [Fact]
        public void LogoutReturnsToTheLoginPageFilledFromTheStoredCredentials()
        {
            session.StartApp();
            session.SignIn();
            Choose("Logout");
            var login = Assert.IsType<LoginPage>(Application.Current.MainPage);
            var viewModel = (LoginViewModel)login.BindingContext;
            Assert.Equal(("tech@example.com", "secret1"), (viewModel.Username, viewModel.Password));
            // Logging out clears the authenticated flag even though the credentials stay stored
            // for the login form.
            Assert.False(App.IsAuthenticated);
        }

        [Theory]
        [InlineData(true, 1, true)]
        [InlineData(true, -1, false)]
        [InlineData(false, 1, false)]
        public void IsAuthenticatedNeedsTheFlagAndAnUnexpiredToken(bool flag, int minutesLeft, bool expected)
        {
            // Setting a token starts a 300-minute expiry, which the range checks: a token set at
            // 10:00 must expire between 14:59 and 15:00.
            App.Token = "token";
            Assert.InRange(App.TokenExpiry, DateTime.Now.AddMinutes(299), DateTime.Now.AddMinutes(300));
            // The expiry then moves to one minute ahead or behind, and IsAuthenticated must need
            // both the flag and an expiry still in the future.
            App.TokenExpiry = DateTime.Now.AddMinutes(minutesLeft);
            App.IsAuthenticated = flag;
            Assert.Equal(expected, App.IsAuthenticated);
            // Reset because App's state is static and shared with the other tests.
            App.IsAuthenticated = false;
        }

        [Theory]
        [InlineData("TECH@Example.COM", "secret1", true)]
        [InlineData("tech@example.com", "Secret1", false)]
        [InlineData("admin@example.com", "secret1", false)]
        public void StoredCredentialsMatchIgnoringUsernameCaseOnly(string username, string password, bool expected)
        {
            session.StartApp();
            session.SignIn();
            // A fresh store checks against the credentials stored by the sign-in above: the
            // username ignores case, the password does not, and another user fails.
            var store = new ZendeRexDataStore();
            Assert.Equal(expected, PhonePlatform.Run(() => store.CachedAuthenticate(new Credentials { Username = username, Password = password })));
        }

        [Fact]
        public void OnlineWritesAreRefusedWhileChangesWaitInTheQueue()
        {
            session.StartApp();
            session.SignIn();
            Choose("Go Offline");
            var card = Card("JC-1002");
            PhonePlatform.Run(() => Store.UpdateJobCardAsync(card));
            Choose("Go Online");
            Answer();

            var note = new JobCardNote { Oid = Guid.NewGuid(), JobCard = card.Oid, Description = "Refused " + Guid.NewGuid() };
            card.PolicyNumber = "P-" + Guid.NewGuid().ToString("N");
            // Do is used because each write stops on an alert, and Answer then dismisses it.
            Do(() => Store.AddNoteAsync(note));
            Assert.StartsWith("Cached data needs to be synced", Answer());
            Do(() => Store.UpdateJobCardAsync(card));
            Assert.StartsWith("Cached data needs to be synced", Answer());
            // Neither refused write reached the service.
            Assert.DoesNotContain(note.Description, Server("JobCardNotes"));
            Assert.DoesNotContain(card.PolicyNumber, Server("JobCards"));
        }

        [Theory]
        [InlineData(CacheOperation.Create, true)]
        [InlineData(CacheOperation.Update, true)]
        [InlineData(CacheOperation.Delete, false)]
        public void SyncReplaysCreatesAndUpdatesAndKeepsTheRest(CacheOperation operation, bool replayed)
        {
            session.StartApp();
            session.SignIn();
            var note = new JobCardNote { Oid = Guid.NewGuid(), JobCard = Card("JC-1001").Oid, Description = "Queued " + Guid.NewGuid() };
            var url = "/JobCardNotes";
            // Update and Delete need the note on the service first, with a URL that names it.
            if (operation == CacheOperation.Update || operation == CacheOperation.Delete)
            {
                url += "/" + note.Oid;
                PhonePlatform.Run(() => Store.CreateRemoteObjectAsync("/JobCardNotes", new JobCardNote { Oid = note.Oid, JobCard = note.JobCard, Description = "Before" }));
            }
            // The entry is built directly in the shape the offline store queues and is keyed by
            // its own oid.
            var entry = new CachedObject { Oid = Guid.NewGuid(), Object = note, Operation = operation, Url = url, ObjectType = typeof(JobCardNote) };
            PhonePlatform.Run(async () => await BlobCache.LocalMachine.InsertObject(entry.Oid.ToString(), entry));

            // SyncDataAsync must report true only when it replays the entry. A queued delete stays
            // in the queue, so the note's queued text never reaches the service.
            Assert.Equal(replayed, PhonePlatform.Run(() => new SyncDataViewModel().SyncDataAsync()));
            Assert.Equal(!replayed, Queued());
            Assert.Equal(replayed, Server("JobCardNotes").Contains(note.Description));
        }
    }
}
