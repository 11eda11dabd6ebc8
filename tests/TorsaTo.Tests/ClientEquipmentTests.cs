/*
 * Tests the Clients and Equipment screens end to end by driving the running app's views and
 * checking both the on-screen lists and the web service. Each test starts with Open, which
 * restarts the app through the shared AppSession, signs in and picks a side-menu entry. The page
 * helpers then work on the returned page, and each touch goes through Do so its effects finish
 * before the next assertion. Post seeds records with its own sign-in before Open, so the screen
 * loads them. Server reads back with the app's own token, so it only works after Open has signed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ScreenHost;
using Syncfusion.SfAutoComplete.XForms;
using TorsaTo.Models;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TorsaTo.Tests
{
    /// <summary>
    /// xUnit runs every class in the "App" collection one at a time and hands each the same
    /// AppSession fixture, so all these tests share one app host and web service.
    /// </summary>
    [Collection("App")]
    public class ClientEquipmentTests
    {
        private readonly AppSession session;

        public ClientEquipmentTests(AppSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Posting queues the touch on the app's UI loop, and Pump runs it and the work it triggers
        /// before returning, so the caller's next line sees the finished result.
        /// </summary>
        private static void Do(Action touch)
        {
            PhonePlatform.Post(touch);
            PhonePlatform.Pump();
        }

        /// <summary>Signs in on a clean device and opens a screen from the side menu.</summary>
        private Page Open(string title)
        {
            session.StartApp();
            var main = (MainPage)session.SignIn();
            var menu = ((MenuPage)main.Master).FindByName<ListView>("ListViewMenu");
            // Setting SelectedItem acts like tapping the menu row, and Single fails the test
            // unless exactly one menu entry has that title.
            Do(() => menu.SelectedItem = menu.ItemsSource.Cast<HomeMenuItem>().Single(i => i.Title == title));
            // After navigation the detail NavigationPage's current page is the screen just opened,
            // which every later helper works on.
            return ((NavigationPage)main.Detail).CurrentPage;
        }

        /// <summary>
        /// Resolves the page on top of the app, such as a detail page opened over a list. It only
        /// works while the top page is a NavigationPage; once a detail page closes and MainPage is
        /// back on top, the cast throws.
        /// </summary>
        private static Page Top => ((NavigationPage)PhonePlatform.TopPage()).CurrentPage;

        private static void Tap(Page page, string text)
        {
            // Activating the toolbar item through IMenuItemController runs its command as a tap
            // would. Single requires exactly one item with that text.
            Do(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate());
        }

        private static void Search(Page page, string text)
        {
            // Relies on the page's content being a StackLayout with exactly one SearchBar child;
            // setting Text fires the page's filtering just as typing does.
            Do(() => ((StackLayout)((ContentPage)page).Content).Children.OfType<SearchBar>().Single().Text = text);
        }

        private static List<T> Rows<T>(Page page)
        {
            // Any page other than ClientsPage is read as the equipment screen. The ItemsSource is
            // read at call time, so a second call after a search returns the filtered rows.
            return page.FindByName<ListView>(page is ClientsPage ? "ClientsListView" : "EquipmentListView").ItemsSource.Cast<T>().ToList();
        }

        /// <summary>Types the choice in an autocomplete and picks it from the suggestions it offers.</summary>
        private static void Pick(Page page, string name, string item)
        {
            // Setting Text makes the box filter its Suggestions. Selecting the exact matching
            // suggestion then fires the selection handlers, and Single also proves the choice was
            // offered.
            var box = page.FindByName<SfAutoComplete>(name);
            Do(() => box.Text = item);
            Do(() => box.Select(box.Suggestions.Single(s => (string)s == item)));
        }

        /// <summary>Sends a record to the web service as another device would (before this one signs in).</summary>
        private void Post(string collection, string json)
        {
            // Signs in with its own header credentials rather than the app's token, so records can
            // be seeded before the app has signed in at all.
            using var http = new HttpClient();
            var login = new HttpRequestMessage(HttpMethod.Post, session.ApiAddress + "/api/Authentication");
            login.Headers.Add("username", "tech@example.com");
            login.Headers.Add("password", "secret1");
            login.Headers.Add("database", "AcmeField");
            // The endpoint returns the token as a JSON string, so the surrounding quotes are
            // trimmed to leave the bare bearer value.
            var token = http.Send(login).Content.ReadAsStringAsync().Result.Trim('"');
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // EnsureSuccessStatusCode makes the seeding fail the test straight away if the service
            // rejects the record.
            http.PostAsync(session.ApiAddress + "/api/" + collection, new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        private string Server(string collection)
        {
            using var http = new HttpClient();
            // Uses the token the app got when it signed in, so this is only valid after Open.
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", App.Token);
            return http.GetStringAsync(session.ApiAddress + "/api/" + collection).Result;
        }

        private JObject Server(string collection, Guid oid)
        {
            // Parses the whole collection and finds the record by Oid. Single throws when the
            // record is absent.
            return JArray.Parse(Server(collection)).Cast<JObject>().Single(o => (Guid)o["Oid"] == oid);
        }

        [Fact]
        public void ClientsScreenListsTheServiceClients()
        {
            var page = Open("Clients");
            // Checks that a seeded client reaches the list with both name and email mapped.
            Assert.Contains(Rows<Client>(page), c => c.FullName == "Pieter Botha" && c.Email == "pieter@botha-eng.example.com");
        }

        /// <summary>
        /// Each row gives the search text, a client who must stay listed and one who must be
        /// filtered out. The mixed case and the company and email fragments show matching is
        /// case-insensitive across name, company and email.
        /// </summary>
        [Theory]
        [InlineData("naledi", "Naledi Khumalo", "Johan Smit")]
        [InlineData("SMIT", "Johan Smit", "Pieter Botha")]
        [InlineData("Botha Eng", "Pieter Botha", "Naledi Khumalo")]
        [InlineData("naledi@khumalofoods", "Naledi Khumalo", "Pieter Botha")]
        public void SearchingClientsMatchesNameCompanyOrEmailAndClearingRestores(string text, string found, string other)
        {
            var page = Open("Clients");
            // The unfiltered count is taken first, so clearing the search can be shown to bring
            // every row back.
            var all = Rows<Client>(page).Count;
            Search(page, text);
            Assert.Contains(found, Rows<Client>(page).Select(c => c.FullName));
            Assert.DoesNotContain(other, Rows<Client>(page).Select(c => c.FullName));
            Search(page, "");
            Assert.Equal(all, Rows<Client>(page).Count);
        }

        [Fact]
        public void AddingAClientSendsItAndListsIt()
        {
            var page = Open("Clients");
            // The list goes through a filter and back first, so the check below covers a new
            // client appearing after a search has been cleared.
            Search(page, "x");
            Search(page, "");
            // A fresh id in every email keeps these clients apart from those left by earlier runs
            // against the same service.
            var id = Guid.NewGuid().ToString("N");
            foreach (var name in new[] { "Thandi", "Sipho" })
            {
                Tap(page, "Add");
                var detail = Top;
                detail.FindByName<Entry>("FirstName").Text = name;
                detail.FindByName<Entry>("LastName").Text = "Mokoena";
                detail.FindByName<Entry>("Email").Text = name + id + "@example.com";
                detail.FindByName<Entry>("Street").Text = "9 Long Street";
                Tap(detail, "Save");
                // A successful save closes the detail page, leaving MainPage on top again.
                Assert.IsType<MainPage>(PhonePlatform.TopPage());
            }

            // Server returns the raw JSON text, so a substring check is enough to find the second
            // email.
            Assert.Contains("Sipho" + id, Server("Clients"));
            // Both added clients must be listed, matched by the unique email suffix and the street
            // typed in.
            Assert.Equal(2, Rows<Client>(page).Count(c => c.Email.EndsWith(id + "@example.com") && c.Street == "9 Long Street"));
        }

        [Fact]
        public void AClientWithoutARequiredFieldShowsItsMessageAndIsNotSent()
        {
            // Names the field left empty and the message expected for it, so the loops below stay
            // the same for any single missing field.
            var (empty, message) = ("LastName", "last name is required");
            var page = Open("Clients");
            Tap(page, "Add");
            var detail = Top;
            var lastName = Guid.NewGuid().ToString("N");
            foreach (var (field, text) in new[] { ("FirstName", "Ann"), ("LastName", lastName), ("Email", "ann@example.com") })
            {
                detail.FindByName<Entry>(field).Text = field == empty ? "" : text;
            }
            Tap(detail, "Save");

            // The detail page still being on top shows the failed validation kept the page open.
            Assert.Same(detail, Top);
            foreach (var field in new[] { "FirstName", "LastName", "Email" })
            {
                // Error labels are named after the view model type, the field and "Error". Only
                // the empty field's label may be visible or hold text.
                var label = detail.FindByName<Label>("ClientDetailViewModel_" + field + "Error");
                Assert.Equal(field == empty, label.IsVisible);
                Assert.Equal(field == empty ? message : "", label.Text);
            }
            Assert.DoesNotContain(lastName, Server("Clients"));
        }

        [Fact]
        public void EditingAClientSendsTheChangeAndTheListHoldsIt()
        {
            var oid = Guid.NewGuid();
            // Doubled braces give literal braces in the interpolated JSON. The record is seeded
            // before Open, so the list fetched at sign-in already holds it.
            Post("Clients", $"{{\"Oid\":\"{oid}\",\"FirstName\":\"Edit\",\"LastName\":\"Me\",\"Email\":\"edit@example.com\",\"Street\":\"1 Old Road\"}}");
            var page = Open("Clients");
            // Selecting the row opens its detail page, as a tap on it would.
            Do(() => page.FindByName<ListView>("ClientsListView").SelectedItem = Rows<Client>(page).Single(c => c.Oid == oid));
            var detail = Top;
            detail.FindByName<Entry>("Company").Text = "Edited Ltd";
            detail.FindByName<Entry>("Street").Text = "2 New Road";
            Tap(detail, "Save");

            var client = Rows<Client>(page).Single(c => c.Oid == oid);
            Assert.Equal(("Edited Ltd", "2 New Road"), (client.Company, client.Street));
            // The change must reach both the list row and the stored record on the service.
            Assert.Equal("2 New Road", (string)Server("Clients", oid)["Street"]);
        }

        [Fact]
        public void EquipmentScreenListsTheRegister()
        {
            var page = Open("Equipment");
            // The row shows values derived from the record's links, the client's company and the
            // location's name, not just its own fields.
            Assert.Contains(Rows<Equipment>(page), e => e.Description == "Daikin FTXM35 (DK-35-00981)" && e.ClientCompany == "Botha Engineering" && e.LocationName == "Head Office");
        }

        /// <summary>
        /// Each row gives the search text, a serial that must stay listed and one that must drop
        /// out, covering serial, description, client company and location name case-insensitively.
        /// </summary>
        [Theory]
        [InlineData("dk-35", "DK-35-00981", "CR-42-11452")]
        [InlineData("CARRIER", "CR-42-11452", "DK-35-00981")]
        [InlineData("khumalo foods", "CR-42-11452", "DK-35-00981")]
        [InlineData("Head Office", "DK-35-00981", "CR-42-11452")]
        public void SearchingEquipmentMatchesSerialDescriptionClientOrLocationAndClearingRestores(string text, string serial, string other)
        {
            var page = Open("Equipment");
            var all = Rows<Equipment>(page).Count;
            Search(page, text);
            Assert.Contains(Rows<Equipment>(page), e => e.SerialNumber == serial);
            Assert.DoesNotContain(Rows<Equipment>(page), e => e.SerialNumber == other);
            Search(page, "");
            Assert.Equal(all, Rows<Equipment>(page).Count);
        }

        [Fact]
        public void AddingEquipmentSendsWhatWasPickedAndListsIt()
        {
            var page = Open("Equipment");
            // Filters and clears the list before adding, so the new unit is shown to land in the
            // list after a cleared search.
            Search(page, "x");
            Search(page, "");
            Tap(page, "Add");
            var detail = Top;
            // "SN-" plus eight hex digits of a new Guid gives a serial unique enough to find the
            // added row again.
            var serial = "SN-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Pick(detail, "ClientAutoComplete", "Pieter Botha");
            // The location is picked after the client because the location suggestions come from
            // the chosen client.
            Pick(detail, "LocationAutoComplete", "27 Marine Drive, Paarden Eiland, Cape Town, 7405");
            Pick(detail, "MakeAutoComplete", "Samsung");
            Pick(detail, "ModelAutoComplete", "AR12 WindFree");
            // Set through Do so the picker's change handlers run on the UI loop.
            Do(() => detail.FindByName<Picker>("EquipmentTypePicker").SelectedItem = "Air Conditioner");
            ((EquipmentDetailViewModel)detail.BindingContext).SerialNumber = serial;
            Tap(detail, "Save");

            Assert.IsType<MainPage>(PhonePlatform.TopPage());
            var unit = Rows<Equipment>(page).Single(e => e.SerialNumber == serial);
            var sent = Server("Equipment", unit.Oid);
            // The stored record must hold the ids of the picked client, location and equipment
            // type. Make and model are not checked here.
            Assert.Equal(("c1000000-000a-4000-8000-000000000001", "10c00000-000a-4000-8000-000000000002", "e7e00000-000a-4000-8000-000000000001"),
                ((string)sent["Client"], (string)sent["Location"], (string)sent["EquipmentType"]));
        }

        [Fact]
        public void EquipmentWithOnlyASerialNumberShowsTheRequiredPicksAndIsNotSent()
        {
            var page = Open("Equipment");
            // The length of the collection's JSON text serves as a count; an unchanged length
            // means nothing was added.
            var count = Server("Equipment").Length;
            Tap(page, "Add");
            var detail = Top;
            ((EquipmentDetailViewModel)detail.BindingContext).SerialNumber = "SN-ONLY";
            Tap(detail, "Save");

            Assert.Same(detail, Top);
            // The serial number was given, so its error stays hidden while each missing pick shows
            // its own message.
            Assert.False(detail.FindByName<Label>("EquipmentDetailViewModel_SerialNumberError").IsVisible);
            foreach (var (field, message) in new[] { ("Client", "Client is required"), ("EquipmentType", "Equipment type is required"), ("Location", "Location is required") })
            {
                Assert.Equal(message, detail.FindByName<Label>("EquipmentDetailViewModel_" + field + "Error").Text);
            }
            Assert.Equal(count, Server("Equipment").Length);
        }

        [Fact]
        public void PickingAClientOffersItsLocationsAndAMakeItsModels()
        {
            var page = Open("Equipment");
            Tap(page, "Add");
            var detail = Top;
            var viewModel = (EquipmentDetailViewModel)detail.BindingContext;
            Pick(detail, "ClientAutoComplete", "Pieter Botha");
            // Picking a client narrows the location suggestions to that client's addresses.
            Assert.Contains("27 Marine Drive, Paarden Eiland, Cape Town, 7405", viewModel.LocationDescriptionList);
            Assert.DoesNotContain("45 Jan Smuts Avenue, Parktown, Johannesburg, 2193", viewModel.LocationDescriptionList);
            Pick(detail, "MakeAutoComplete", "Carrier");
            // Picking a make narrows the models to that make's, here exactly one.
            Assert.Equal(new[] { "42QHC" }, viewModel.ModelDescriptionList);
            // Changing the client must replace the location suggestions, not add to them.
            Pick(detail, "ClientAutoComplete", "Naledi Khumalo");
            Assert.Contains("45 Jan Smuts Avenue, Parktown, Johannesburg, 2193", viewModel.LocationDescriptionList);
            Assert.DoesNotContain("27 Marine Drive, Paarden Eiland, Cape Town, 7405", viewModel.LocationDescriptionList);
        }

        [Fact]
        public void EditingEquipmentSendsTheChangeAndTheListHoldsIt()
        {
            var oid = Guid.NewGuid();
            // Seeds a unit whose location differs from the one picked below, so the edit visibly
            // moves it.
            Post("Equipment", $"{{\"Oid\":\"{oid}\",\"Client\":\"c1000000-000a-4000-8000-000000000001\",\"Location\":\"10c00000-000a-4000-8000-000000000001\",\"Make\":\"3a4e0000-000a-4000-8000-000000000001\",\"Model\":\"30de0000-000a-4000-8000-000000000001\",\"EquipmentType\":\"e7e00000-000a-4000-8000-000000000001\",\"SerialNumber\":\"ED-1\"}}");
            var page = Open("Equipment");
            Do(() => page.FindByName<ListView>("EquipmentListView").SelectedItem = Rows<Equipment>(page).Single(e => e.Oid == oid));
            var detail = Top;
            // The type picker is filled from the seeded EquipmentType id when the record opens.
            Assert.Equal("Air Conditioner", detail.FindByName<Picker>("EquipmentTypePicker").SelectedItem);
            Pick(detail, "LocationAutoComplete", "27 Marine Drive, Paarden Eiland, Cape Town, 7405");
            ((EquipmentDetailViewModel)detail.BindingContext).SerialNumber = "ED-2";
            Tap(detail, "Save");

            var unit = Rows<Equipment>(page).Single(e => e.Oid == oid);
            // The list's location name follows the newly picked address.
            Assert.Equal(("ED-2", "Warehouse"), (unit.SerialNumber, unit.LocationName));
            Assert.Equal("ED-2", (string)Server("Equipment", oid)["SerialNumber"]);
        }

        /// <summary>
        /// Covers a missing street, a missing suburb and a complete address, where no alert is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData("", "Gardens", "Please enter a street")]
        [InlineData("9 Long Street", null, "Please enter a suburb")]
        [InlineData("9 Long Street", "Gardens", null)]
        public void TheAddressPageChecksStreetAndSuburbThenSendsTheAddress(string street, string suburb, string alert)
        {
            session.StartApp();
            // This client view model is never passed to the address page, yet the asserts below
            // expect the saved address on it, so the save must reach it without a direct
            // reference.
            var client = new ClientBaseDetailViewModel();
            // The current address object is kept so a replacement can be detected by reference.
            var before = client.ClientBase.PostalAddressNavigation;
            var page = new AddressBaseDetailPage(new AddressBaseDetailViewModel());
            // Run waits for the modal push to finish before the fields are filled.
            PhonePlatform.Run(() => Application.Current.MainPage.Navigation.PushModalAsync(page));
            page.FindByName<Entry>("Street").Text = street;
            page.FindByName<Entry>("Suburb").Text = suburb;
            Do(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Save")).Activate());

            // SingleOrDefault yields null when no alert was shown, which matches the row with null
            // alert.
            Assert.Equal(alert, PhonePlatform.Dialogs.OfType<AlertArguments>().SingleOrDefault()?.Message);
            Assert.Equal(alert == null ? street : null, client.ClientBase.PostalAddressNavigation.Street);
            // Only a successful save replaces the address object; a rejected one leaves the same
            // reference.
            Assert.Equal(alert == null, client.ClientBase.PostalAddressNavigation != before);
        }
    }
}
