/*
 * UI tests that drive the stock take and inventory movement screens through a text-rendered
 * Screen, then check both what the app shows and what the web service stored. Open starts the app,
 * signs in and picks a side-menu entry; Do and Row find a control's number in the rendered text
 * and send it a command, so both need Open to have set the screen field first. Server and Post
 * bypass the app and call the service directly with the signed-in user's token, while Fetches
 * counts log lines to see how often the app called it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ScreenHost;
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
    /// xUnit runs test classes in the same collection one after another, so these tests never share
    /// the app or service with another test in the collection while running.
    /// </summary>
    [Collection("App")]
    public class StockTests
    {
        /// <summary>
        /// Fixed Oids of records the tests expect the service to hold already; MainWarehouse and
        /// Van are compared against the locations a saved record points to.
        /// </summary>
        private static readonly Guid SeedStockTake = Guid.Parse("57a40000-000a-4000-8000-000000000001");
        private static readonly Guid SeedMovement = Guid.Parse("30fe0000-000a-4000-8000-000000000001");
        private static readonly Guid MainWarehouse = Guid.Parse("1e4c0000-000a-4000-8000-000000000001");
        private static readonly Guid Van = Guid.Parse("1e4c0000-000a-4000-8000-000000000002");
        private readonly AppSession session;
        /// <summary>
        /// Set by Open; each test gets a new instance, so it is null until Open runs.
        /// </summary>
        private Screen screen;

        public StockTests(AppSession session)
        {
            this.session = session;
        }

        [Fact]
        public void StockTakeListShowsOpenOnesAndRefreshFetchesOnce()
        {
            Open("Stock Take");
            Assert.Contains("Stock Take for Van 1 at", screen.Render());
            // The trailing space makes the log match exact, so a longer path starting with the
            // same text is not counted; a refresh must call the service exactly once.
            Assert.Equal(1, Fetches("/StockTakes ", () => Do("refresh", "list  ")));
        }

        [Fact]
        public void CreatedStockTakeIsSentAndListed()
        {
            Open("Stock Take");
            // Tapping the first image control opens the detail page of a new record.
            Do("tap", "(image");
            var stockTake = Shown<StockTakeDetailViewModel>();
            Assert.Contains("Stock Take for Van 1 at", screen.Render());
            Assert.True(stockTake.Oid != Guid.Empty && stockTake.InProgress && stockTake.StockTakeItem.Count == 0);
            Assert.Equal((App.CurrentUser.Oid, Van), (stockTake.User.Value, stockTake.InventoryLocation.Value));
            // The tab line holds only Info, marked selected, so a new unsaved stock take offers no
            // Items tab yet.
            Assert.Matches(@"tabs\s+Info\*\s*$", screen.Render().Split('\n').Single(l => l.Contains("Info*")));
            Do("tap", "Save");
            Assert.True(Server<StockTake>("StockTakes").Single(s => s.Oid == stockTake.Oid).InProgress);
            Assert.Contains(ListPage<StockTakeViewModel>().StockTakes, s => s.Oid == stockTake.Oid);
            // Reopened from the list because only the saved stock take offers the Items tab.
            OpenStockTake(stockTake.Oid);
            Do("pick", "Info", "Items");
            Do("tap", "Add item");
            PickItem("GAS", "GAS-R32 -:- R32 refrigerant (kg)", "3");
            Assert.Contains("GAS-R32 | R32 refrigerant (kg) | Qty: 3", screen.Render());
        }

        [Fact]
        public void OpenedStockTakeListsItsLines()
        {
            Open("Stock Take");
            OpenStockTake(SeedStockTake);
            Do("pick", "Info", "Items");
            Assert.Contains("AC-FLT-01 | Air filter | Qty: 5", screen.Render());
        }

        [Fact]
        public void CountedItemIsSentAndItsEditToo()
        {
            Open("Stock Take");
            // Opened before and closed: only the page now open handles the item below.
            OpenStockTake(SeedStockTake);
            Do("tap", "Cancel");
            OpenStockTake(SeedStockTake);
            Do("pick", "Info", "Items");
            Do("tap", "Add item");
            // Saving with no item picked must show the validation message instead of closing.
            Do("tap", "Save");
            Assert.Contains("Item is required", screen.Render());
            // An item the web service cannot be reached for is not listed, and the user is told.
            using (AppSession.ServiceDown())
            {
                PickItem("GAS", "GAS-R32 -:- R32 refrigerant (kg)", "6");
            }
            // Exactly one Error alert is expected for the failed send; it is dismissed with ok
            // before going on.
            Assert.Single(PhonePlatform.Dialogs, d => d is AlertArguments a && a.Title == "Error");
            Assert.DoesNotContain("Qty: 6", screen.Render());
            screen.Do("ok");
            Do("tap", "Add item");
            PickItem("GAS", "GAS-R32 -:- R32 refrigerant (kg)", "7");
            Assert.Contains("GAS-R32 | R32 refrigerant (kg) | Qty: 7", screen.Render());
            // Last tolerates more than one GAS-R32 line on the seeded stock take; the line's Item
            // must be the picked item's Oid and the quantity is compared as a double.
            var line = Server<StockTakeItem>("StockTakeItems").Last(i => i.StockTake == SeedStockTake && i.ItemStockCode == "GAS-R32");
            Assert.Equal((Guid.Parse("17e30000-000a-4000-8000-000000000002"), 7d), (line.Item.Value, line.Quantity));
            // Editing the row and saving must update the same server record, found by its Oid,
            // from 7 to 8.
            Row("GAS-R32");
            Do("type", "[Quantity]", "8");
            Do("tap", "Save");
            Assert.Equal(8, Server<StockTakeItem>("StockTakeItems").Single(i => i.Oid == line.Oid).Quantity);
        }

        [Fact]
        public void FinishedStockTakeIsCompletedAndLeavesTheList()
        {
            Open("Stock Take");
            Do("tap", "(image");
            var oid = Shown<StockTakeDetailViewModel>().Oid;
            Do("tap", "Save");
            // The Finish button is tapped in place of View Stock Take.
            OpenStockTake(oid, "Finish");
            // Finishing clears InProgress on the service, and the list, which shows open stock
            // takes only, drops it.
            Assert.False(Server<StockTake>("StockTakes").Single(s => s.Oid == oid).InProgress);
            Assert.DoesNotContain(ListPage<StockTakeViewModel>().StockTakes, s => s.Oid == oid);
        }

        [Fact]
        public void MovementListShowsNewestFirstAndRefreshFetchesOnce()
        {
            Open("Inventory Movement");
            Assert.Contains("No.: PS-2001 | Date Of Issue: ", screen.Render());
            Assert.Contains("| From Location: Main Warehouse | To Location: Van 1", screen.Render());
            var dates = ListPage<MassInventoryMovementViewModel>().MassInventoryMovements.Select(m => m.DateOfIssue).ToList();
            // Comparing with a descending copy proves newest-first order; equal dates may sit in
            // any order.
            Assert.Equal(dates.OrderByDescending(d => d), dates);
            Assert.Equal(1, Fetches("/MassInventoryMovements ", () => Do("refresh", "list  ")));
        }

        [Fact]
        public void CreatedMovementIsSentWithItsLinesOnlyOnceBothLocationsArePicked()
        {
            Open("Inventory Movement");
            Do("tap", "(image");
            var movement = Shown<MassInventoryMovementDetailViewModel>();
            Do("pick", "[From Location]", "Main Warehouse");
            // With only From Location picked, Save must show the error and send nothing.
            Do("tap", "Save");
            Assert.Contains("To location is required", screen.Render());
            Assert.DoesNotContain(Server<MassInventoryMovement>("MassInventoryMovements"), m => m.Oid == movement.Oid);
            Do("pick", "[To Location]", "Van 1");
            Do("pick", "Info", "Items");
            Do("tap", "Add Item");
            PickItem("BRK", "BRK-WALL -:- Wall bracket", "2");
            Row("BRK-WALL");
            Do("type", "[Quantity]", "3");
            Do("tap", "Save");
            // Editing the row's quantity from 2 to 3 replaces the line rather than adding a second
            // one.
            Assert.Single(movement.MassInventoryMovementItem);
            // The first Save closed the line page; this one saves the movement itself.
            Do("tap", "Save");
            var saved = Server<MassInventoryMovement>("MassInventoryMovements").Single(m => m.Oid == movement.Oid);
            Assert.Equal((MainWarehouse, Van, 3d), (saved.FromLocation.Value, saved.ToLocation.Value, saved.MassInventoryMovementItem.Single().Quantity));
            // The list row must show the picking slip number the service holds for the saved
            // movement.
            Assert.Contains($"No.: {saved.PickingSlipNumber} |", screen.Render());
        }

        [Fact]
        public void EditedMovementIsSent()
        {
            // A fresh movement with both locations is posted first, so the list shows it when it
            // loads.
            var movement = OpenOwnMovement();
            Assert.Contains("[From Location] \"Main Warehouse\"", screen.Render());
            Do("pick", "[To Location]", "Main Warehouse");
            Do("tap", "Save");
            Assert.Equal(MainWarehouse, Server<MassInventoryMovement>("MassInventoryMovements").Single(m => m.Oid == movement.Oid).ToLocation);
        }

        [Fact]
        public void LineAddedToASavedMovementIsSentAndItsEditToo()
        {
            var movement = OpenOwnMovement();
            Do("pick", "Info", "Items");
            Do("tap", "Add Item");
            PickItem("KIT", "KIT-INST -:- Installation kit", "4");
            Assert.Contains("KIT-INST | Installation kit | Qty: 4", screen.Render());
            Row("KIT-INST");
            Do("type", "[Quantity]", "5");
            Do("tap", "Save");
            // Single holds because the movement was just created and this is its only line.
            var line = Server<MassInventoryMovementItem>("MassInventoryMovementItems").Single(i => i.MassInventoryMovement == movement.Oid);
            Assert.Equal(("KIT-INST", 5d), (line.ItemStockCode, line.Quantity));
        }

        /// <summary>
        /// Choices have the form code -:- description; a code with no matching item leaves the
        /// whole choice text as the stock code and no description or Item.
        /// </summary>
        [Theory]
        [InlineData(false, "GAS-R32 -:- R32 refrigerant (kg)", "GAS-R32", "R32 refrigerant (kg)")]
        [InlineData(true, "LAB-HR -:- Labour (hour)", "LAB-HR", "Labour (hour)")]
        [InlineData(false, "NO-SUCH -:- Nothing", null, null)]
        [InlineData(true, "-:- Nothing", null, null)]
        public void PickedStockCodeFillsTheLine(bool movement, string choice, string code, string description)
        {
            session.StartApp();
            session.SignIn();
            // The page is built directly around the view model rather than reached by navigation.
            var line = movement ? (BaseViewModel)new MassInventoryMovementItemDetailViewModel() : new StockTakeItemDetailViewModel();
            Page page = movement
                ? new MassInventoryMovementItemDetailPage(null, (MassInventoryMovementItemDetailViewModel)line)
                : new StockTakeItemDetailPage(null, (StockTakeItemDetailViewModel)line);
            page.FindByName<Syncfusion.SfAutoComplete.XForms.SfAutoComplete>("autoComplete").Select(choice);
            // dynamic reads the same member names from either view model type.
            dynamic filled = line;
            // For example, "NO-SUCH -:- Nothing" expects ItemStockCode to be that whole text and
            // ItemDescription null.
            Assert.Equal((code ?? choice, description), ((string)filled.ItemStockCode, (string)filled.ItemDescription));
            // The expected Item is the Oid of the local item with that stock code, or null when
            // none matches.
            Assert.Equal(LocalRepository.ItemList.FirstOrDefault(i => i.StockCode == code)?.Oid, (Guid?)filled.Item);
        }

        [Fact]
        public void LinesAreLoadedForTheirOwnStockTakeOrMovementOnly()
        {
            session.StartApp();
            session.SignIn();
            var stockTake = new StockTake { Oid = Guid.NewGuid(), User = App.CurrentUser.Oid, InProgress = true, DateTimeCaptured = DateTime.Now };
            Post("StockTakes", stockTake);
            Post("StockTakeItems", new StockTakeItem { Oid = Guid.NewGuid(), StockTake = stockTake.Oid, ItemStockCode = "LAB-HR", Quantity = 1 });
            // The movement is posted without locations; only its Oid is needed to attach a line.
            var movement = Post("MassInventoryMovements", new MassInventoryMovement { Oid = Guid.NewGuid(), DateOfIssue = DateTime.Now });
            Post("MassInventoryMovementItems", new MassInventoryMovementItem { Oid = Guid.NewGuid(), MassInventoryMovement = movement.Oid, ItemStockCode = "LAB-HR", Quantity = 1 });
            foreach (var oid in new[] { stockTake.Oid, SeedStockTake })
            {
                var loaded = new StockTakeDetailViewModel { Oid = oid };
                PhonePlatform.Run(() => loaded.ExecuteLoadItemsCommand());
                // The new stock take holds only a LAB-HR line, so AC-FLT-01 must show up for the
                // seeded one alone.
                Assert.Equal(oid == SeedStockTake, loaded.StockTakeItem.Any(i => i.ItemStockCode == "AC-FLT-01"));
            }
            foreach (var oid in new[] { movement.Oid, SeedMovement })
            {
                var loaded = new MassInventoryMovementDetailViewModel { Oid = oid };
                // This load call returns nothing, so it is wrapped to hand Run a completed task.
                PhonePlatform.Run(() => { loaded.ExecuteLoadItemsCommand(); return Task.CompletedTask; });
                Assert.Equal(oid == SeedMovement, loaded.MassInventoryMovementItem.Any(i => i.ItemStockCode == "PIPE-CU-6"));
            }
        }

        /// <summary>Starts the app, signs in and opens the side menu's screen.</summary>
        private void Open(string menuItem, Action signedIn = null)
        {
            session.StartApp();
            session.SignIn();
            // Runs after sign-in, when the token exists, and before the first render, so posted
            // records are there when the list loads.
            signedIn?.Invoke();
            screen = new Screen();
            screen.Render();
            screen.Do("menu");
            Row(menuItem);
        }

        private void OpenStockTake(Guid oid, string button = "View Stock Take")
        {
            // Rows are found by their captured time text, so two stock takes showing the same time
            // would open the first.
            var stockTake = ListPage<StockTakeViewModel>().StockTakes.Single(s => s.Oid == oid);
            Row("Date Captured: " + stockTake.DateTimeCaptured);
            Do("tap", button);
        }

        private MassInventoryMovementDetailViewModel OpenOwnMovement()
        {
            var movement = new MassInventoryMovement { Oid = Guid.NewGuid(), DateOfIssue = DateTime.Now, FromLocation = MainWarehouse, ToLocation = Van };
            Open("Inventory Movement", () => Post("MassInventoryMovements", movement));
            // The row is found by the picking slip number the service assigned to the posted
            // movement.
            Row($"No.: {Server<MassInventoryMovement>("MassInventoryMovements").Single(m => m.Oid == movement.Oid).PickingSlipNumber} |");
            return Shown<MassInventoryMovementDetailViewModel>();
        }

        private void PickItem(string search, string choice, string quantity)
        {
            Do("type", "[Item Search]", search);
            Do("pick", "[Item Search]", choice);
            Do("type", "[Quantity]", quantity);
            Do("tap", "Save");
        }

        /// <summary>The view model of the modal page on top.</summary>
        private static T Shown<T>()
        {
            // The modal on top is a NavigationPage; its current page carries the view model.
            return (T)((NavigationPage)PhonePlatform.TopPage()).CurrentPage.BindingContext;
        }

        private T ListPage<T>()
        {
            // The list pages live in the flyout's detail NavigationPage.
            var main = (FlyoutPage)Application.Current.MainPage;
            return (T)((NavigationPage)main.Detail).CurrentPage.BindingContext;
        }

        /// <summary>Runs a command on the first control whose line on the screen holds the text.</summary>
        private string Do(string verb, string control, string arg = "")
        {
            // Rendered control lines start with their number, such as "  7 button Save"; for
            // control "Save" n becomes "7". First throws when no line holds the text.
            var n = screen.Render().Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+) (.*)$")).First(m => m.Success && m.Groups[2].Value.Contains(control)).Groups[1].Value;
            // TrimEnd drops the trailing space when no argument is given, so "tap 7 " becomes "tap
            // 7".
            var result = screen.Do($"{verb} {n} {arg}".TrimEnd());
            // Any error the app recorded during the command fails the test at once.
            Assert.Empty(PhonePlatform.Errors);
            return result;
        }

        /// <summary>Taps the first row holding the text.</summary>
        private void Row(string text)
        {
            string list = null;
            foreach (var line in screen.Render().Split('\n'))
            {
                // Row lines start with "N." and list lines with "N list "; the latest list number
                // is kept, so a row 5 under list 3 is tapped with "row 3 5".
                var m = Regex.Match(line, @"^\s*(\d+)(\.| list )");
                list = m.Success && m.Groups[2].Value != "." ? m.Groups[1].Value : list;
                if (m.Success && m.Groups[2].Value == "." && line.Contains(text))
                {
                    screen.Do($"row {list} {m.Groups[1].Value}");
                    return;
                }
            }
            throw new InvalidOperationException($"no row holds {text}:\n{screen.Render()}");
        }

        /// <summary>How many times the app fetched the collection while the action ran.</summary>
        private static int Fetches(string collection, Action action)
        {
            var (log, console) = (new StringWriter(), Console.Out);
            // App log output is captured only while the action runs, then the console is put back.
            Console.SetOut(log);
            action();
            Console.SetOut(console);
            return Regex.Matches(log.ToString(), "Size of Call for " + collection).Count;
        }

        private static List<T> Server<T>(string collection)
        {
            using var client = Client();
            // The call blocks until the service answers and the JSON list is read into T records.
            return JsonConvert.DeserializeObject<List<T>>(client.GetStringAsync(collection).GetAwaiter().GetResult());
        }

        private static T Post<T>(string collection, T record)
        {
            using var client = Client();
            // EnsureSuccessStatusCode throws on any non-success reply, failing the test before the
            // record is returned.
            client.PostAsync(collection, new StringContent(JsonConvert.SerializeObject(record), Encoding.UTF8, "application/json")).GetAwaiter().GetResult().EnsureSuccessStatusCode();
            return record;
        }

        private static HttpClient Client()
        {
            // The base ends in "/api/", so relative names such as "StockTakes" are resolved
            // beneath it.
            var client = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZENDEREX_API") + "/api/") };
            // App.Token is sent as the bearer token, so these calls work only after a sign-in.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
            return client;
        }
    }
}
