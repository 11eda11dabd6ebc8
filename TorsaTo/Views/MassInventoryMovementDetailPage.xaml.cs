/*
 * Edits one mass inventory movement and its list of items on a modal page bound to the view model
 * passed in. The constructor sets the add or edit mode, starts loading items and subscribes to
 * "UpdateItem" and "SaveItem" messages from the item detail page, passing each to the view model's
 * update or create method. Selecting or adding an item opens that item page modally, sharing this
 * page's mapper. Save validates, broadcasts the whole view model under a save or update key, then
 * unsubscribes and closes. Cancel only unsubscribes and closes.
 */
using AutoMapper;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using Syncfusion.XForms.TabView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MassInventoryMovementDetailPage : ContentPage
    {
        MassInventoryMovementDetailViewModel viewModel;
        private readonly IMapper _mapper;

        /// <summary>
        /// IsNew sets both the page title and, later in Save_Clicked, which message key is sent.
        /// </summary>
        public MassInventoryMovementDetailPage(MassInventoryMovementDetailViewModel viewModel, bool IsNew)
        {
            InitializeComponent();

            viewModel.IsNew   = IsNew;
            viewModel.Title   = IsNew ? "Add Inventory Movement" : "Edit Inventory Movement";
            
            this.viewModel    = viewModel;
            BindingContext    = this.viewModel;

            // One mapper per page, handed to every item detail page opened from here.
            _mapper           = AppBootstrapper.CreateMapper();

            // Item loading is started before the message subscriptions below are registered.
            viewModel.ExecuteLoadItemsCommand();

            // Only messages sent by MassInventoryMovementItemDetailPage with an item view model
            // payload reach these handlers, and they stay active while item pages sit above this
            // modal.
            MessagingCenter.Subscribe<MassInventoryMovementItemDetailPage, MassInventoryMovementItemDetailViewModel>(this, "UpdateItem", async (sender, massInventoryMovementItem) =>
            {
                await viewModel.UpdateMassInventoryMovementItem(massInventoryMovementItem);
            });

            MessagingCenter.Subscribe<MassInventoryMovementItemDetailPage, MassInventoryMovementItemDetailViewModel>(this, "SaveItem", async (sender, massInventoryMovementItem) =>
            {
                await viewModel.CreateMassInventoryMovementItem(massInventoryMovementItem);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }

        // Closing with the back button removes the item subscriptions as Cancel and Save do.
        protected override bool OnBackButtonPressed()
        {
            UnsubscribeAll();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Cancel, Save and the back button all call this before the page closes.
        /// </summary>
        private void UnsubscribeAll()
        {
            MessagingCenter.Unsubscribe<MassInventoryMovementItemDetailPage, MassInventoryMovementItemDetailViewModel>(this, "UpdateItem");
            MessagingCenter.Unsubscribe<MassInventoryMovementItemDetailPage, MassInventoryMovementItemDetailViewModel>(this, "SaveItem");
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // An invalid form returns here, so the page stays open and no message is sent.
            if (!ValidationHelper.IsFormValid(viewModel, this))
                return;

            var key = viewModel.IsNew ? "SaveMassInventoryMovement" : "UpdateMassInventoryMovement";

            // The message goes out before unsubscribing and popping, so subscribers get the view
            // model while this page is still open.
            MessagingCenter.Send(this, key, viewModel);
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }

        async void OnMassInventoryMovementItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var massInventoryMovementItem = args.SelectedItem as MassInventoryMovementItemDetailViewModel;

            // Clearing SelectedItem below raises this handler again with null, which this check
            // ignores.
            if (massInventoryMovementItem == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new MassInventoryMovementItemDetailPage(_mapper, massInventoryMovementItem)));

            // Manually deselect item.
            MassInventoryMovementItemsListView.SelectedItem = null;
        }

        async public void AddItem_Clicked(object sender, EventArgs eventArgs)
        {
            // The new item carries the parent's Oid and is flagged as new.
            var massInventoryMovementItem = new MassInventoryMovementItemDetailViewModel() { MassInventoryMovement = viewModel.Oid, IsNewItem = true };
            await Navigation.PushModalAsync(new NavigationPage(new MassInventoryMovementItemDetailPage(_mapper, massInventoryMovementItem)));
        }

        public void OnSelectedFromLocationChanged(object sender, EventArgs eventArgs)
        {
            // The picker's selected text is turned back into a location object by the view model.
            viewModel.FromLocation = viewModel.GetSelectedLocation(FromLocationPicker.SelectedItem.ToString());
        }

        public void OnSelectedToLocationChanged(object sender, EventArgs eventArgs)
        {
            viewModel.ToLocation = viewModel.GetSelectedLocation(ToLocationPicker.SelectedItem.ToString());
        }
    }
}
