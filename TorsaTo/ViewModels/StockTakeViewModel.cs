/*
 * Keeps an observable list of stock take detail view models. The list is read from the
 * "stockTakes" key of Akavache's local machine cache and refreshed from the data store through
 * GetAndFetchLatest. Create, update and complete follow one order: change the list, write the
 * whole list back to that key as StockTake models, send the single stock take to the data store,
 * then start a reload. Failures in those three are reported to App Center and shown in an alert,
 * while errors in the cache read or server fetch show nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using AutoMapper;
using Microsoft.AppCenter.Crashes;
using TorsaTo.Models;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Lists the current user's open stock takes, and creates, updates and completes them. The
    /// constructor loads nothing, because the page builds this view model more than once.
    /// </summary>
    public class StockTakeViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps in both directions, from StockTake models to detail view models on load and back to
        /// models for the cache and the data store.
        /// </summary>
        private readonly IMapper _mapper;
        private ObservableCollection<StockTakeDetailViewModel> stockTakes;
        private StockTakeDetailViewModel currentStockTake;

        public StockTakeViewModel()
        {
            _mapper = AppBootstrapper.CreateMapper();
            Title = "Stock Takes";
            // Starts as an empty collection, so Insert and Remove do not meet null before the
            // first load.
            StockTakes = new ObservableCollection<StockTakeDetailViewModel>();
        }

        /// <summary>
        /// A load replaces the whole collection through this setter, which raises the change for
        /// bindings. Create and complete change it in place, which the ObservableCollection reports
        /// itself.
        /// </summary>
        public ObservableCollection<StockTakeDetailViewModel> StockTakes
        {
            get { return stockTakes; }
            set
            {
                stockTakes = value;
                OnPropertyChanged("StockTakes");
            }
        }

        public StockTakeDetailViewModel CurrentStockTake
        {
            get { return currentStockTake; }
            set
            {
                currentStockTake = value;
                OnPropertyChanged("CurrentStockTake");
            }
        }

        public void PopulateStockTakeList()
        {
            // The fetch predicate is true whenever the cached entry was created before now, so a
            // server fetch runs on nearly every load. An entry written at 10:00:00 and read at
            // 10:00:05 gives 5 seconds, which is more than zero, so it is fetched again. The
            // predicate is false only when the clock reads the same or an earlier time.
            var cache = BlobCache.LocalMachine;
            // The cached stock takes are shown first, then replaced by the fetched ones.
            cache.GetAndFetchLatest("stockTakes", ZendeRexDataStore.GetRemoteStockTakesAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero)
                .Subscribe(stockTakeList =>
                {
                    // A null list clears the key, so the next load has no cached value to show
                    // first, and the list on screen stays as it is.
                    if (stockTakeList == null)
                    {
                        cache.Invalidate("stockTakes");
                        return;
                    }
                    // Each value received replaces the collection, with the newest
                    // DateTimeCaptured first. The empty error handler means a failed read or fetch
                    // leaves the list unchanged, and the error never reaches the catch in
                    // ExecuteLoadStockTakesCommand.
                    StockTakes = new ObservableCollection<StockTakeDetailViewModel>(_mapper.Map<IEnumerable<StockTakeDetailViewModel>>(stockTakeList.OrderByDescending(s => s.DateTimeCaptured)));
                }, ex => { });
        }

        /// <summary>
        /// The cache key holds models, as the server fetch does, so the list is mapped back before
        /// it is stored.
        /// </summary>
        private async Task CacheStockTakes()
        {
            var cache = BlobCache.LocalMachine;
            // Both steps are awaited, so the next read of the key sees the list as it is now,
            // including changes the server has not yet received.
            await cache.Invalidate("stockTakes");
            // The whole list is written each time, so a change to a single stock take is kept only
            // if its view model is in StockTakes.
            await cache.InsertObject("stockTakes", _mapper.Map<List<StockTake>>(StockTakes));
        }

        public async Task CreateStockTake(StockTakeDetailViewModel stockTakeDetailViewModel)
        {
            try
            {
                // Goes to index 0, the top of the newest-first list, before caching, so the cache
                // write includes it.
                StockTakes.Insert(0, stockTakeDetailViewModel);
                await CacheStockTakes();
                // The server is told only after the cache is written. If this call throws, the
                // stock take stays in the list and the cache, and the catch reports the error.
                await ZendeRexDataStore.CreateStockTakeAsync(_mapper.Map<StockTake>(stockTakeDetailViewModel));
                // Not awaited: the reload sets up its subscription and returns, so this method can
                // end before the refreshed list arrives.
                ExecuteLoadStockTakesCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while creating the stock take. The error is {ex.Message}", "OK");
            }
        }

        public async Task UpdateStockTake(StockTakeDetailViewModel stockTakeDetailViewModel)
        {
            try
            {
                // Adds nothing to the list. The edited view model must already be in StockTakes,
                // or its changes reach the server but not the cache.
                await CacheStockTakes();
                await ZendeRexDataStore.UpdateStockTakeAsync(_mapper.Map<StockTake>(stockTakeDetailViewModel));
                ExecuteLoadStockTakesCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the stock take. The error is {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// A completed stock take is no longer in progress, so it leaves the list of open ones.
        /// </summary>
        public async Task CompleteStockTake(StockTakeDetailViewModel stockTakeDetailViewModel)
        {
            if (stockTakeDetailViewModel == null)
                return;

            try
            {
                // Cleared before the mapping below, so the StockTake sent to the server carries
                // InProgress false.
                stockTakeDetailViewModel.InProgress = false;
                // Removed before caching, so the cache no longer holds it. If the server update
                // then throws, it stays out of both.
                StockTakes.Remove(stockTakeDetailViewModel);
                await CacheStockTakes();
                await ZendeRexDataStore.UpdateStockTakeAsync(_mapper.Map<StockTake>(stockTakeDetailViewModel));
                ExecuteLoadStockTakesCommand();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while completing the stock take. The error is {ex.Message}", "OK");
            }
        }

        public void ExecuteLoadStockTakesCommand()
        {
            // A call made while another is setting up returns at once, without loading.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                PopulateStockTakeList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Application.Current.MainPage.DisplayAlert("Refresh Unsuccessful", $"The refresh of the current view was unsuccessful. The error is {ex.Message}", "Ok");
            }
            finally
            {
                // PopulateStockTakeList does not wait for the server fetch, so IsBusy is cleared
                // while that fetch may still be running.
                IsBusy = false;
            }
        }

        public Task ExecuteCancelCommand()
        {
            return Task.CompletedTask;
        }
    }
}
