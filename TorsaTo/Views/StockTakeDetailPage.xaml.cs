/*
 * Adds or edits a stock take in a modal page bound to a StockTakeDetailViewModel supplied by the
 * caller. The constructor sets the view model's new/existing flag, then either initialises it or
 * loads its items when the list is empty. It also relays item messages from
 * StockTakeItemDetailPage into the view model's create and update methods. Selecting a row, or
 * adding an item, opens a modal item page that receives the page's mapper. Saving validates the
 * form, broadcasts the view model and closes the page.
 */
using AutoMapper;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockTakeDetailPage : ContentPage
    {
        StockTakeDetailViewModel viewModel;
        private readonly IMapper _mapper;

        public StockTakeDetailPage(StockTakeDetailViewModel viewModel, bool IsNew)
		{
			InitializeComponent();
            this.viewModel = viewModel;
            this.viewModel.IsNewStockTake = IsNew;
            this.Title = this.viewModel.IsNewStockTake ? "Add stock take" : "Edit stock take";

            if (IsNew)
            {
                viewModel.InitialiseData();
            }
            else
            {
                // An existing stock take whose item list is already filled skips the load, so its
                // current items are kept.
                if (this.viewModel.StockTakeItem.Count == 0)
                {
                    this.viewModel.ExecuteLoadItemsCommand();
                }
            }
            
            BindingContext = this.viewModel;
            // One mapper is created per page and handed to every item page opened from it.
            _mapper = AppBootstrapper.CreateMapper();

            // Subscriptions are keyed on this page and removed when it closes (Cancel, Save or the
            // back button), so item pages opened later reach only the page that is open.
            MessagingCenter.Subscribe<StockTakeItemDetailPage, StockTakeItemDetailViewModel>(this, "UpdateItem", async (sender, stockTakeItem) =>
            {
                await viewModel.UpdateStockTakeItem(stockTakeItem);
            });

            MessagingCenter.Subscribe<StockTakeItemDetailPage, StockTakeItemDetailViewModel>(this, "SaveItem", async (sender, stockTakeItem) =>
            {
                await viewModel.CreateStockTakeItem(stockTakeItem);
            });
        }       

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            UnsubscribeAll();
            this.Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            UnsubscribeAll();
            // Subscriptions are removed first, and the base class still decides whether the back
            // press is handled.
            return base.OnBackButtonPressed();
        }

        private void UnsubscribeAll()
        {
            MessagingCenter.Unsubscribe<StockTakeItemDetailPage, StockTakeItemDetailViewModel>(this, "UpdateItem");
            MessagingCenter.Unsubscribe<StockTakeItemDetailPage, StockTakeItemDetailViewModel>(this, "SaveItem");
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // validate data before proceeding
            if (!Services.ValidationHelper.IsFormValid(viewModel, this))
            {
                // An invalid form sends nothing and leaves the page open, with its subscriptions
                // still active.
                return;
            }

            // For example, a new stock take is broadcast as "SaveStockTake" and an existing one as
            // "UpdateStockTake".
            string messageKey = viewModel.IsNewStockTake ? "SaveStockTake" : "UpdateStockTake";
           
            MessagingCenter.Send(this, messageKey, viewModel);
            UnsubscribeAll();
            this.Navigation.PopModalAsync();
           
        }

        async void OnStockTakeItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var stockTakeItem = args.SelectedItem as StockTakeItemDetailViewModel;
            // Clearing the selection after navigation raises this handler again with null, which
            // returns here.
            if (stockTakeItem == null)
                return;
           
            await Navigation.PushModalAsync(new NavigationPage(new StockTakeItemDetailPage(_mapper, stockTakeItem)));

            // Manually deselect item.
            StockTakeItemsListView.SelectedItem = null;
        }

        public async void AddItem_Clicked(object sender, EventArgs eventArgs)
        {
            // The new item carries this stock take's Oid and is flagged as new before its page
            // opens.
            StockTakeItemDetailViewModel stockTakeItemDetail = new StockTakeItemDetailViewModel()
            {
                StockTake = viewModel.Oid,
                IsNewItem = true
            };
            await Navigation.PushModalAsync(new NavigationPage(new StockTakeItemDetailPage(_mapper, stockTakeItemDetail)));
            
        }

    }
}
