/*
 * Keeps the list of mass inventory movements in step with the local Akavache cache and the remote
 * data store. The constructor loads the list at once through the same method the load command
 * calls; that method guards with IsBusy and hands off to PopulateMassInventoryMovementList.
 * Creating or updating writes the whole in-memory collection to the cache under one key, sends the
 * record to the store, then reloads. Failures are reported to App Center Crashes and shown to the
 * user in an alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using TorsaTo.Models;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using System.Reactive;
using Microsoft.AppCenter.Crashes;
using AutoMapper;

namespace TorsaTo.ViewModels
{
    public class MassInventoryMovementViewModel : BaseViewModel
    {
            /// <summary>
            /// Converts between the view models and the model types in both directions: model lists
            /// become view models on loading, and view models become models before they are sent.
            /// </summary>
            private readonly IMapper _mapper;
            private ObservableCollection<MassInventoryMovementDetailViewModel> massInventoryMovements;
            private MassInventoryMovementDetailViewModel currentMassInventoryMovement;
            public MassInventoryMovementViewModel()
            {
                _mapper = AppBootstrapper.CreateMapper();
                LoadMassInventoryMovementsCommand = new Command(() => ExecuteLoadMassInventoryMovementsCommand());
                // MassInventoryMovements stays null until the cache or the fetch first delivers a
                // list.
                ExecuteLoadMassInventoryMovementsCommand();
            }
            public ObservableCollection<MassInventoryMovementDetailViewModel> MassInventoryMovements
            {
                get { return massInventoryMovements; }
                set
                {
                    massInventoryMovements = value;
                    OnPropertyChanged("MassInventoryMovements");
                }
            }
            public Command LoadMassInventoryMovementsCommand { get; set; }
            public MassInventoryMovementDetailViewModel CurrentMassInventoryMovement
            {
                get { return currentMassInventoryMovement; }
                set
                {
                    currentMassInventoryMovement = value;
                    OnPropertyChanged("CurrentMassInventoryMovement");
                }
            }
            public void PopulateMassInventoryMovementList()
            {
                try
                {
                    var cache = Akavache.
                           BlobCache.LocalMachine;
                    // The staleness check is true for any cache age above zero, so the cached copy
                    // is shown first and a server fetch always follows. The subscriber can
                    // therefore run twice, and both runs replace the whole collection. A null fetch
                    // (an error status) or a failed one (offline) leaves the list as it is.
                    cache.GetAndFetchLatest("massInventoryMovements", ZendeRexDataStore.GetRemoteMassInventoryMovementsAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero)
                        .Subscribe(massInventoryMovementList => { if (massInventoryMovementList == null) return; MassInventoryMovements = new ObservableCollection<MassInventoryMovementDetailViewModel>(_mapper.Map<IEnumerable<MassInventoryMovementDetailViewModel>>(massInventoryMovementList.OrderByDescending(j => j.DateOfIssue))); }, ex => { });
                }
                catch (Exception ex)
                {
                    // The exception is rethrown so that ExecuteLoadMassInventoryMovementsCommand
                    // can alert the user. Errors raised inside the subscription are swallowed by
                    // its empty handler and never reach this catch; only failures while setting up
                    // the subscription do.
                    Crashes.TrackError(ex);
                    throw;
                }
            }

            public async Task CreateMassInventoryMovement(MassInventoryMovementDetailViewModel massInventoryMovementDetailViewModel)
            {
                try
                {
                    // The movement is added to the list first, so the cache copy written next
                    // includes it even if the server calls below fail.
                    MassInventoryMovements.Add(massInventoryMovementDetailViewModel);
                    var cache = Akavache.BlobCache.LocalMachine;
                    // Invalidating and then inserting replaces the cached list under the key that
                    // PopulateMassInventoryMovementList reads.
                    await cache.Invalidate("massInventoryMovements");
                    await cache.InsertObject("massInventoryMovements", MassInventoryMovements);
                    // The movement itself is created before its items. The items are then sent one
                    // at a time in order, and a failure on one stops the rest from being sent.
                    await ZendeRexDataStore.CreateMassInventoryMovementAsync(_mapper.Map<MassInventoryMovement>(massInventoryMovementDetailViewModel));
                    foreach (var item in massInventoryMovementDetailViewModel.MassInventoryMovementItem)
                    {
                        await ZendeRexDataStore.CreateMassInventoryMovementItemAsync(_mapper.Map<MassInventoryMovementItem>(item));
                    }
                    // The reload replaces the whole collection, first from the cache and then from
                    // the server.
                    ExecuteLoadMassInventoryMovementsCommand();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while creating the stock take. The error is {ex.Message}", "OK");
                }
            }

            public async Task UpdateMassInventoryMovement(MassInventoryMovementDetailViewModel massInventoryMovementDetailViewModel)
            {
                try
                {
                    var cache = Akavache.BlobCache.LocalMachine;
                    // The cache is rewritten from the current collection, so edits reach it only
                    // if the passed view model is one of the collection's elements.
                    await cache.Invalidate("massInventoryMovements");
                    await cache.InsertObject("massInventoryMovements", MassInventoryMovements);
                    await ZendeRexDataStore.UpdateMassInventoryMovementAsync(_mapper.Map<MassInventoryMovement>(massInventoryMovementDetailViewModel));
                    ExecuteLoadMassInventoryMovementsCommand();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the Mass Inventory Movements. The error is {ex.Message}", "OK");
                }
            }
            public void ExecuteLoadMassInventoryMovementsCommand()
            {
                // A call made while another is busy returns without loading.
                if (IsBusy)
                    return;

                // PopulateMassInventoryMovementList returns once it has subscribed, so IsBusy is
                // cleared before any results arrive. It therefore only blocks overlapping setups,
                // not overlapping updates of the list.
                IsBusy = true;

                try
                {
                    PopulateMassInventoryMovementList();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // The method is synchronous, so the alert is not awaited and the method
                    // returns while the alert is still showing.
                    Application.Current.MainPage.DisplayAlert("Refresh Unsuccessful", $"The refresh of the current view was unsuccessful. The error is {ex.Message}", "Ok");
                }
                finally
                {
                    IsBusy = false;
                }
            }
            public async Task ExecuteCancelCommand()
            {
                if (IsBusy)
                    return;

                IsBusy = true;

                try
                {

                }
                finally
                {
                    IsBusy = false;
                }
            }
    }
}
