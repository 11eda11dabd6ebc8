/*
 * Tests a job card's tabs by driving the tabbed detail page: notes, items, checklists, signatures,
 * photos and equipment. OpenCard signs in, has the list view model create a Service card, clears
 * any alerts that creation raises and pushes the card's page modally. Tests then touch controls
 * found by name, or by walking the logical tree for unnamed ones. They compare the on-screen rows
 * with what Stored fetches from the web service and sometimes with a fresh view model built from
 * the same card. Black decodes a saved PNG so a signature's drawing can be checked pixel by pixel.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ScreenHost;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfImageEditor.XForms;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TorsaTo.Tests
{
    /// <summary>What a technician records on a job card: notes, items, checklists, signatures, photos, equipment.</summary>
    [Collection("App")]
    public class JobCardDetailTests
    {
        /// <summary>
        /// Fixed Oids of a seeded inventory location, checklist status and fault type, compared
        /// with the ids the service stores once the matching names are picked.
        /// </summary>
        private static readonly Guid MainWarehouse = new Guid("1e4c0000-000a-4000-8000-000000000001");
        private static readonly Guid Completed = new Guid("5a100000-000a-4000-8000-000000000004");
        private static readonly Guid WaterLeak = new Guid("fa070000-000a-4000-8000-000000000002");
        private readonly AppSession session;

        public JobCardDetailTests(AppSession session)
        {
            this.session = session;
        }

        private static Page Top => ((NavigationPage)PhonePlatform.TopPage()).CurrentPage;

        /// <summary>
        /// The tabbed page and its tabs share this view model, so it holds the card's lists and
        /// create and update calls.
        /// </summary>
        private static JobCardDetailViewModel Card(Page page) => (JobCardDetailViewModel)page.BindingContext;

        /// <summary>
        /// Queues the touch on the UI loop and pumps until its work is done, so assertions see the
        /// result.
        /// </summary>
        private static void Do(Action touch)
        {
            PhonePlatform.Post(touch);
            PhonePlatform.Pump();
        }

        private static void Save(Page page) => Do(() => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == "Save")).Activate());

        /// <summary>
        /// Buttons are found by their text anywhere in the page's tree, and SendClicked fires them
        /// like a tap.
        /// </summary>
        private static void Tap(Page page, string text) => Do(() => Walk(page).OfType<Button>().Single(b => b.Text == text).SendClicked());

        /// <summary>
        /// Depth-first over logical children, starting with the element itself, so unnamed controls
        /// inside tabs and layouts can be found by type.
        /// </summary>
        private static IEnumerable<Element> Walk(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Walk));

        private static ListView List(Page page, string name) => page.FindByName<ListView>(name);

        private static List<T> Rows<T>(Page page, string name) => List(page, name).ItemsSource.Cast<T>().ToList();

        /// <summary>What the web service holds for the card, fetched as the app fetches.</summary>
        private static List<T> Stored<T>(Guid card) => PhonePlatform.Run(async () => (await new ZendeRexDataStore().GetRemoteObjectsAsync<T>("/jobcard/" + card)).ToList());

        /// <summary>
        /// Signs in (unless signedIn), has the list page create a Service card for Pieter Botha
        /// (which adds the job type's checklists) and opens it as View Job does.
        /// </summary>
        private JobCardTabbedDetailPage OpenCard(bool signedIn = false)
        {
            if (!signedIn)
            {
                session.StartApp();
                session.SignIn();
            }
            // The card is built with the same view-model calls its screen uses: the client, that
            // client's first offered location, then the job type.
            var card = new JobCardDetailViewModel();
            card.GetSelectedClient("Pieter Botha");
            card.GetSelectedLocation(card.LocationDescriptionList.First());
            card.GetSelectedJobType("Service");
            // The list page's view model is taken from MainPage's detail, so the card is created
            // the same way the list screen creates one.
            var list = (JobCardViewModel)((NavigationPage)((MainPage)Application.Current.MainPage).Detail).CurrentPage.BindingContext;
            PhonePlatform.Run(() => list.CreateJobCard(card.JobCard));
            // Earlier tests' cards share this booking, so the list page may warn of a conflict; it is
            // answered here, or later work would stop as if it waited on it.
            foreach (var alert in PhonePlatform.Dialogs.OfType<AlertArguments>().ToList())
            {
                // Removing the alert keeps later checks of Dialogs clear of it, and
                // SetResult(true) completes it with the accepting answer.
                PhonePlatform.Dialogs.Remove(alert);
                alert.SetResult(true);
            }
            // A fresh view model over the created card, as opening it from the list does.
            var page = new JobCardTabbedDetailPage(new JobCardDetailViewModel(card.JobCard), false);
            // Wrapped in a NavigationPage so pages the card opens are pushed onto it and Top can
            // reach them.
            Do(() => Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(page)));
            return page;
        }

        private static JobCardItemDetailPage AddItem(JobCardTabbedDetailPage page, string pick = null)
        {
            Tap(page, "Add item");
            // The add button pushes the item page, which is now on top.
            var itemPage = (JobCardItemDetailPage)Top;
            if (pick != null)
            {
                // Selecting a choice string fires the box's selection handling, which fills the
                // item.
                Do(() => itemPage.FindByName<SfAutoComplete>("autoComplete").Select(pick));
            }
            return itemPage;
        }

        [Fact]
        public void NotesAreListedWithTheirAuthorStoredAndEdited()
        {
            var page = OpenCard();
            // A card just opened must have finished loading.
            Assert.False(Card(page).IsBusy);
            foreach (var text in new[] { "Arrived on site", "Unit serviced" })
            {
                Tap(page, "Add note");
                Top.FindByName<Editor>("Note").Text = text;
                Save(Top);
            }
            var first = Rows<JobCardNote>(page, "JobCardNotesListView").Single(n => n.Description == "Arrived on site");
            // A note's author is taken from the signed-in user.
            Assert.Equal("Thabo Nkosi", first.UserDisplayName);

            Do(() => List(page, "JobCardNotesListView").SelectedItem = first);
            Top.FindByName<Editor>("Note").Text = "Arrived at 09:00";
            Save(Top);

            var expected = new[] { "Arrived at 09:00", "Unit serviced" };
            Assert.Equal(expected, Rows<JobCardNote>(page, "JobCardNotesListView").Select(n => n.Description).OrderBy(d => d));
            Assert.Equal(expected, Stored<JobCardNote>(Card(page).Oid).Select(n => n.Description).OrderBy(d => d));
            // A new view model over the same JobCard shows the notes were kept on the card object
            // too, not just in the list.
            Assert.Equal(expected, new JobCardDetailViewModel(Card(page).JobCard).JobCardNotes.Select(n => n.Description).OrderBy(d => d));
        }

        [Fact]
        public void ANoteIsAddedOncePerOid()
        {
            var card = Card(OpenCard());
            var note = new JobCardNoteDetailViewModel(card.JobCard, "Once").JobCardNote;
            PhonePlatform.Run(() => card.CreateJobCardNote(note));
            // The same note object, with the same Oid, is created twice. Only one copy may appear
            // on screen or on the service.
            PhonePlatform.Run(() => card.CreateJobCardNote(note));
            Assert.Single(card.JobCardNotes);
            Assert.Single(Stored<JobCardNote>(card.Oid));
        }

        [Fact]
        public void ItemIsRequiredThenSavedListedAndEdited()
        {
            var page = OpenCard();
            PhonePlatform.Run(() => Card(page).CreateJobCardSignatureAsync(new JobCardSignatureDetailViewModel(Card(page).JobCard, "Pieter Botha").JobCardSignature));
            var itemPage = AddItem(page);
            Save(itemPage);
            Assert.Equal("Item is required", itemPage.FindByName<Label>("JobCardItemDetailViewModel_ItemError").Text);
            // Saving without an item keeps the item page open with its error shown.
            Assert.Same(itemPage, Top);

            Do(() => itemPage.FindByName<SfAutoComplete>("autoComplete").Select("KIT-INST -:- Installation kit"));
            Save(itemPage);
            var item = Assert.Single(Rows<JobCardItem>(page, "JobCardItemsListView"));
            Assert.Equal("KIT-INST", item.ItemStockCode);

            Do(() => List(page, "JobCardItemsListView").SelectedItem = item);
            // The quantity entry has no name, so it is found by its placeholder.
            Walk(Top).OfType<Entry>().Single(e => e.Placeholder == "Quantity").Text = "3";
            Do(() => Top.FindByName<Picker>("LocationPicker").SelectedItem = "Main Warehouse");
            Save(Top);
            var stored = Assert.Single(Stored<JobCardItem>(Card(page).Oid));
            Assert.Equal(("KIT-INST", 3.0, (Guid?)MainWarehouse), (stored.ItemStockCode, stored.Quantity, stored.InventoryLocation));
        }

        [Fact]
        public void PickedStockCodeIsCutFromItsChoiceAndFillsTheItem()
        {
            // A choice reads "code -:- description". For this one the item gets stock code
            // "GAS-R32" and description "R32 refrigerant (kg)", a quantity of 1, and its cost and
            // selling prices and Oid from the matching entry in the item list.
            var itemPage = AddItem(OpenCard(), "GAS-R32 -:- R32 refrigerant (kg)");
            var item = ((JobCardItemDetailViewModel)itemPage.BindingContext).JobCardItem;
            Assert.Equal(("GAS-R32", "R32 refrigerant (kg)", 1.0, (double?)320, (double?)540), (item.ItemStockCode, item.Description, item.Quantity, item.CostPrice, item.SellingPrice));
            Assert.Equal(LocalRepository.ItemList.Single(i => i.StockCode == "GAS-R32").Oid, item.Item);

            // The box's text edited to one without the separator picks nothing and keeps the item.
            var box = itemPage.FindByName<SfAutoComplete>("autoComplete");
            Do(() =>
            {
                box.Text = "GAS";
                // The page's handler is called directly with text that has no separator. Errors
                // staying empty shows it throws nothing.
                itemPage.OnSelectionChanged(box, EventArgs.Empty);
            });
            Assert.Empty(PhonePlatform.Errors);
            Assert.Equal(("R32 refrigerant (kg)", LocalRepository.ItemList.Single(i => i.StockCode == "GAS-R32").Oid), (item.Description, item.Item));
        }

        [Theory]
        [InlineData(true, 15.0)]
        [InlineData(false, 14.0)]
        public void NewItemTakesItsVatFromTheSettings(bool registered, double percentage)
        {
            var page = OpenCard();
            // Settings change after the card opens but before the item page is built. The
            // percentage is a whole number and the item holds the fraction, so 15 becomes 0.15.
            App.Settings = new Settings { VatRegistered = registered, VatPercentage = percentage };
            var itemPage = AddItem(page);
            var item = ((JobCardItemDetailViewModel)itemPage.BindingContext).JobCardItem;
            Assert.Equal((registered, percentage / 100), (item.Vat, item.VatPercentage));
            Assert.Equal(registered, itemPage.FindByName<Switch>("VatSwitch").IsToggled);
        }

        [Fact]
        public void ViewChildItemsListsTheComponentsOfThePickedItem()
        {
            var itemPage = AddItem(OpenCard(), "KIT-INST -:- Installation kit");
            Tap(itemPage, "View child items");
            var children = ((ChildItemsViewModel)Top.BindingContext).ChildItems;
            // Components are listed in their stored order as stock code and quantity.
            Assert.Equal(new[] { "PIPE-CU-6 x3", "BRK-WALL x1" }, children.Select(c => c.ChildItemStockCode + " x" + c.Quantity));
        }

        [Theory]
        [InlineData("item", true)]
        [InlineData("checklist", true)]
        [InlineData("item", false)]
        public void ItemAndChecklistChangesRemoveTheSignaturesWhenTheSettingsSaySo(string change, bool delete)
        {
            var card = Card(OpenCard());
            // The settings download lands in the background; this test's settings must come after it.
            PhonePlatform.PumpUntil(() => App.Settings != null, TimeSpan.FromSeconds(10));
            App.Settings = new Settings { ChangesToJobCardDeleteSignatureMobile = delete };
            PhonePlatform.Run(() => card.CreateJobCardSignatureAsync(new JobCardSignatureDetailViewModel(card.JobCard, "Pieter Botha").JobCardSignature));
            // Either change goes through the card view model: creating an item or updating the
            // first checklist.
            PhonePlatform.Run(() => change == "item"
                ? card.CreateJobCardItem(new JobCardItemDetailViewModel(card).JobCardItem)
                : card.UpdateJobCardChecklistAsync(card.JobCardChecklists.First()));
            // With deletion on, the one signature is removed both from the card and from the
            // service; with it off, it stays.
            Assert.Equal(delete ? 0 : 1, card.JobCardSignatures.Count);
            Assert.Equal(delete ? 0 : 1, Stored<JobCardSignature>(card.Oid).Count);
        }

        [Fact]
        public void ACardClosedWithTheBackButtonKeepsItsSignaturesWhenTheNextCardGetsAnItem()
        {
            var first = Card(OpenCard());
            PhonePlatform.PumpUntil(() => App.Settings != null, TimeSpan.FromSeconds(10));
            App.Settings = new Settings { ChangesToJobCardDeleteSignatureMobile = true };
            PhonePlatform.Run(() => first.CreateJobCardSignatureAsync(new JobCardSignatureDetailViewModel(first.JobCard, "Pieter Botha").JobCardSignature));
            // The back button closes the first card's modal page. The second card opens without
            // signing in again, and adding an item to it must leave the first card's signature
            // alone.
            Do(() => PhonePlatform.TopPage().SendBackButtonPressed());
            Save(AddItem(OpenCard(true), "KIT-INST -:- Installation kit"));
            Assert.Single(Stored<JobCardSignature>(first.Oid));
        }

        [Fact]
        public void ChecklistPageBuildsItsFieldsAndSavesValuesAndStatus()
        {
            var page = OpenCard();
            var checklists = Rows<JobCardChecklist>(page, "JobCardChecklistsListView");
            // The Service job type brings both checklists in this order.
            Assert.Equal(new[] { "Site Safety", "Service Report" }, checklists.Select(c => c.Description));
            Do(() => List(page, "JobCardChecklistsListView").SelectedItem = checklists[1]);

            var checklistPage = Top;
            // The page is a ScrollView over a StackLayout. It holds a status picker, a heading
            // label, then a label and an input control per checklist item, so index 3 is the
            // pressure editor and index 6 is the switch.
            var fields = ((StackLayout)((ScrollView)((ContentPage)checklistPage).Content).Content).Children;
            Assert.Equal(
                new[] { "Not Started", "Readings", "Refrigerant pressure (bar)", "editor", "Work done", "Filter replaced", "False", "Comments", "editor" },
                fields.Select(f => f is Picker p ? p.SelectedItem : f is Label l ? l.Text : f is Switch s ? s.IsToggled.ToString() : f is Editor ? "editor" : f.GetType().Name));
            ((Editor)fields[3]).Text = "4.2";
            ((Switch)fields[6]).IsToggled = true;
            Do(() => ((Picker)fields[0]).SelectedItem = "Completed");
            Save(checklistPage);
            var stored = Stored<JobCardChecklist>(Card(page).Oid).Single(c => c.Description == "Service Report");
            Assert.Equal(Completed, stored.Status);
            // Values are sorted by item Order: the editor text, the switch as "True", and the
            // untouched comments as an empty string.
            Assert.Equal(new[] { "4.2", "True", "" }, stored.JobCardChecklistItem.OrderBy(i => i.Order).Select(i => i.Value));

            // Site Safety is still not completed, so the card cannot be completed.
            Do(() => page.FindByName<Picker>("StatusPicker").SelectedItem = "Completed");
            // Resolution is set so the checklist rule, not a missing resolution, is the reason the
            // save is refused.
            Card(page).Resolution = "Serviced";
            Save(page);
            Assert.Equal("Please complete all checklists before saving", page.FindByName<Label>("ValidationHeader").Text);
        }

        [Fact]
        public void SignatureNeedsANameAndSendsTheDrawing()
        {
            var page = OpenCard();
            Tap(page, "Add signature");
            var signaturePage = Top;
            // Draws a stroke from (20, 40) to (180, 60) on the editor's image.
            signaturePage.FindByName<SfImageEditor>("FileImage").Draw(new Point(20, 40), new Point(180, 60));
            Save(signaturePage);
            // A drawing without a signer's name is refused and the page stays open.
            Assert.True(signaturePage.FindByName<Label>("JobCardSignatureDetailViewModel_DescriptionError").IsVisible);
            Assert.Same(signaturePage, Top);

            signaturePage.FindByName<Editor>("Description").Text = "Pieter Botha";
            Save(signaturePage);
            var listed = Assert.Single(Rows<JobCardSignature>(page, "JobCardSignaturesListView"));
            var stored = Assert.Single(Stored<JobCardSignature>(Card(page).Oid));
            Assert.Equal("Pieter Botha", stored.Description);
            Assert.Equal(listed.Image, stored.Image);
            // The first four bytes are the standard PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, stored.Image.Take(4));
            // Only the drawn stroke is on it.
            Assert.All(Black(stored.Image), p => Assert.True(p.X >= 20 && p.X <= 180 && p.Y >= 40 && p.Y <= 60, $"{p} lies off the stroke"));
        }

        /// <summary>The black points of a PNG of the kind the image editor stand-in writes (8-bit grey, filter 0).</summary>
        private static List<(int X, int Y)> Black(byte[] png)
        {
            // In a PNG the 8-byte signature is followed by the IHDR chunk's 4-byte length and
            // 4-byte type, so width sits at byte 16 and height at byte 20, both big-endian.
            int width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20));
            var data = new MemoryStream();
            // Each chunk is a 4-byte length, a 4-byte type, its data and a 4-byte CRC, hence the
            // 12 + length step. Every IDAT chunk's data is appended, since the image data may span
            // several chunks.
            for (int i = 8, length; i < png.Length; i += 12 + length)
            {
                length = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(i));
                if (Encoding.ASCII.GetString(png, i + 4, 4) == "IDAT")
                {
                    data.Write(png, i + 8, length);
                }
            }
            data.Position = 0;
            var pixels = new MemoryStream();
            // The joined IDAT data is one zlib stream, which inflates to the raw scanlines.
            new ZLibStream(data, CompressionMode.Decompress).CopyTo(pixels);
            var rows = pixels.ToArray();
            // Each scanline is a filter byte followed by one grey byte per pixel, so pixel (x, y)
            // sits at y * (width + 1) + 1 + x. With width 200, (5, 2) is at byte 408. A value of 0
            // is black.
            return (from y in Enumerable.Range(0, height) from x in Enumerable.Range(0, width) where rows[y * (width + 1) + 1 + x] == 0 select (x, y)).ToList();
        }

        [Fact]
        public void PhotoIsAddedEditedAndStillThereWhenTheCardIsReopened()
        {
            var page = OpenCard();
            Tap(page, "Add image");
            Walk(Top).OfType<Editor>().Single().Text = "Broken fan blade";
            Top.FindByName<SfImageEditor>("FileImage").Draw(new Point(20, 40), new Point(180, 60));
            Save(Top);
            // The photo is read back from the service to keep its bytes for comparison after the
            // edit.
            var added = Assert.Single(Stored<JobCardImage>(Card(page).Oid)).Image;
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, added.Take(4));

            Do(() => List(page, "JobCardImagesListView").SelectedItem = Rows<JobCardImage>(page, "JobCardImagesListView").Single());
            Walk(Top).OfType<Editor>().Single().Text = "Broken fan blade, close-up";
            Save(Top);
            var edited = Assert.Single(Stored<JobCardImage>(Card(page).Oid));
            Assert.Equal("Broken fan blade, close-up", edited.Description);
            // Changing only the description must leave the stored image bytes unchanged.
            Assert.Equal(added, edited.Image);
            Assert.Equal("Broken fan blade, close-up", Assert.Single(new JobCardDetailViewModel(Card(page).JobCard).JobCardImages).Description);
        }

        [Fact]
        public void EquipmentOfTheCardsClientIsAddedListedAndEdited()
        {
            var page = OpenCard();
            Tap(page, "Add equipment");
            var equipmentPage = Top;
            var equipment = equipmentPage.FindByName<Picker>("EquipmentPicker");
            // Every unit offered must belong to the card's client, looked up by description in the
            // local register.
            Assert.All(equipment.Items, d => Assert.Equal(Card(page).Client, LocalRepository.EquipmentList.First(e => e.Description == d).Client));
            // Another client's unit with the same description, ahead of it in the register.
            var unit = LocalRepository.EquipmentList.First(e => e.Description == "Daikin FTXM35 (DK-35-00981)");
            // The copy inserted at index 0 has the same description but another client. The stored
            // equipment id must still be the client's own unit, so a plain first match by
            // description would fail.
            LocalRepository.EquipmentList.Insert(0, new Equipment { Oid = Guid.NewGuid(), Client = Guid.NewGuid(), Description = unit.Description });
            Do(() => equipment.SelectedItem = "Daikin FTXM35 (DK-35-00981)");
            Walk(equipmentPage).OfType<Entry>().First().Text = "DK-35-00981";
            Do(() => equipmentPage.FindByName<Picker>("FaultTypePicker").SelectedItem = "Water leak");
            Walk(equipmentPage).OfType<Editor>().First().Text = "Drips onto carpet";
            // A day other than today, which the picker already shows and would not report as a change.
            var bookedIn = DateTime.Today.AddDays(-7);
            Walk(equipmentPage).OfType<DatePicker>().First().Date = bookedIn;
            Save(equipmentPage);
            var row = Assert.Single(Rows<JobCardEquipment>(page, "JobCardEquipmentListView"));
            // Both the typed serial and the chosen booking date must reach the listed row.
            Assert.Equal(("DK-35-00981", (DateTime?)bookedIn), (row.SerialNumber, row.DateBookedIn));

            Do(() => List(page, "JobCardEquipmentListView").SelectedItem = row);
            // The last editor is the repairs field, and the first one held the fault description.
            Walk(Top).OfType<Editor>().Last().Text = "Cleaned drain line";
            Save(Top);
            var stored = Assert.Single(Stored<JobCardEquipment>(Card(page).Oid));
            // The picked fault name must be stored as its fault type Oid, with both text fields
            // kept.
            Assert.Equal(("DK-35-00981", (Guid?)WaterLeak, "Drips onto carpet", "Cleaned drain line"), (stored.SerialNumber, stored.FaultType, stored.FaultDescription, stored.RepairsDone));
            Assert.Equal(unit.Oid, stored.Equipment);
        }
    }
}
