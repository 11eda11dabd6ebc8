using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TorsaTo.Models;
using TorsaTo.ViewModels;
using TorsaTo.Services;
using Xamarin.Forms;
using AutoMapper;
using System.Collections.ObjectModel;
using Akavache;
using System.Reactive.Linq;
using Microsoft.AppCenter.Crashes;

namespace TorsaTo.ViewModels {
    /// <summary>
    /// One stock take and its line items. Items are loaded only for this stock take's Oid.
    /// </summary>
    public class StockTakeDetailViewModel : BaseViewModel {

        #region Variables
        #endregion
        private readonly IMapper _mapper;
        private ObservableCollection<StockTakeItemDetailViewModel> stockTakeItem;
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// AutoMapper also builds stock takes through this constructor, so every instance gets
        /// its mapper, an item list and the load command here.
        /// </summary>
        public StockTakeDetailViewModel()
        {
            _mapper = AppBootstrapper.CreateMapper();
            StockTakeItem = new ObservableCollection<StockTakeItemDetailViewModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Starts a new stock take now, by the signed-in user, at the user's inventory location,
        /// with no items.
        /// </summary>
        public void InitialiseData()
        {
            Oid = Guid.NewGuid();
            DateTimeCaptured = DateTime.Now;
            User = App.CurrentUser.Oid;
            InProgress = true;
            InventoryLocation = App.CurrentUser.AssignedInventoryLocation;
            StockTakeItem = new ObservableCollection<StockTakeItemDetailViewModel>();
        }

        public bool IsNewStockTake { get; set; }
        public bool IsItemsVisible
        {
            // Items are hidden while the stock take has not been saved yet.
            get { return !IsNewStockTake; }
        }

        public bool InProgress { get; set; }
        public Guid Oid { get; set; }
        public DateTime DateTimeCaptured { get; set; }
        public Guid? User { get; set; }
        public Guid? InventoryLocation { get; set; }
        public bool? Approved { get; set; }

        public string Description
        {
            get
            {
                string inventoryLocationString = "";
                string dateTimeCapturedString = "";
                // With no location set, both parts stay empty and the text reads "Stock Take for
                // at ". If the location is not found in the list, the location part is null and
                // shows as blank.
                if (InventoryLocation != null)
                {
                    inventoryLocationString = LocalRepository.InventoryLocationList.Where(i => i.Oid == InventoryLocation).Select(i => i.Location).FirstOrDefault();
                    dateTimeCapturedString = DateTimeCaptured.ToString();

                }
                return $"Stock Take for {inventoryLocationString} at {dateTimeCapturedString}";
            }
        }

        public ObservableCollection<StockTakeItemDetailViewModel> StockTakeItem
        {
            get { return stockTakeItem; }
            set
            {
                stockTakeItem = value;
                OnPropertyChanged("StockTakeItem");
            }
        }

        public async Task UpdateStockTakeItem(StockTakeItemDetailViewModel stockTakeItemDetailViewModel)
        {

            // Updates are sent to the server only for saved stock takes. For a new stock take,
            // edits stay local.
            if (!(this.IsNewStockTake))
            {
                await ZendeRexDataStore.UpdateStockTakeItemAsync(_mapper.Map<StockTakeItem>(stockTakeItemDetailViewModel));
            }
        }

        public async Task CreateStockTakeItem(StockTakeItemDetailViewModel stockTakeItemDetailViewModel)
        {
            try
            {
                // The item is sent (or queued offline) before it is listed and cached, so an item
                // whose server call fails is neither, and the user is told.
                var item = _mapper.Map<StockTakeItem>(stockTakeItemDetailViewModel);
                await ZendeRexDataStore.CreateStockTakeItemAsync(item);
                StockTakeItem.Add(stockTakeItemDetailViewModel);
                var cache = Akavache.BlobCache.LocalMachine;
                // The cache key holds every stock take's items, as the server fetch under the same
                // key does, so the new item is added to them; they are filtered by Oid on loading.
                var cachedItems = await cache.GetObject<List<StockTakeItem>>("stockTakeItems").Catch(Observable.Return(new List<StockTakeItem>()));
                cachedItems.Add(item);
                await cache.Invalidate("stockTakeItems");
                await cache.InsertObject("stockTakeItems", cachedItems);
                await ExecuteLoadItemsCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while creating the stock take item. The error is {ex.Message}", "OK");
            }
            
        }

        public async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                PopulateStockTakeItemList();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Refresh Unsuccessful", $"The stock take's items could not be loaded. The error is {ex.Message}", "Ok");
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void PopulateStockTakeItemList()
        {
            try
            {
                var cache = Akavache.BlobCache.LocalMachine;
                // With a zero threshold, every cached copy counts as stale, so the cached items
                // are shown first and then replaced by the fetched ones. A null fetch (an error
                // status) or a failed one (offline) leaves the items as they are.
                cache.GetAndFetchLatest("stockTakeItems", ZendeRexDataStore.GetRemoteStockTakeItemsAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero)
                    .Subscribe(stockTakeItems => { if (stockTakeItems == null) return; StockTakeItem = new ObservableCollection<StockTakeItemDetailViewModel>(_mapper.Map<IEnumerable<StockTakeItemDetailViewModel>>(stockTakeItems.Where(i => i.StockTake == Oid))); }, ex => { });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw;
            }
        }

        private bool FilterStockTakeItem(StockTakeItem i)
        {
            // Returns false for items with no stock take, so they never match this one.
            if ((i.StockTake == null) || (i.StockTake == null))
                return false;

            return ((Guid)i.StockTake == Oid);
        }

        private async void LoadItemsCommand_Pressed()
        {
            await ExecuteLoadItemsCommand();
        }

        private bool filterItems(StockTakeItem i)
        {
            if ((i.StockTake == null) || (i.StockTake == null))
                return false;

            return ((Guid)i.StockTake == Oid);
        }



        #region Methods
        private bool filterStockTakes(StockTakeItem i)
        {
            if ((i.StockTake == null) || (i.StockTake == null))
                return false;

            return ((Guid)i.StockTake == Oid);
        }

        private bool filter(StockTakeItem i)
        {
            if ((i.StockTake == null) || (i.StockTake == null))
                return false;

            return ((Guid)i.StockTake == Oid);
        }
        #endregion
    }
}
