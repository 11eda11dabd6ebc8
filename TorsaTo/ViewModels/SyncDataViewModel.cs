/*
 * Pushes locally queued CachedObject entries to the remote store and reports progress as text.
 * SyncData guards with IsBusy and calls SyncDataAsync, which reads every CachedObject from the
 * Akavache LocalMachine cache, sends each unsynced one and rewrites the cache so it holds only
 * what still failed. LocalRepository.IsSyncInProgress is raised during a sync and lowered on each
 * exit path. DeleteCacheAsync drops all queued entries without sending them.
 */
using TorsaTo.Models;
using TorsaTo.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class SyncDataViewModel : BaseViewModel
    {
        private string resultString;

        public SyncDataViewModel()
        {
            Title = "Sync Data";
            resultString = "";
        }

        /// <summary>
        /// Returns at once when a sync is already running, so overlapping calls do not send the
        /// same entries twice.
        /// </summary>
        public async Task SyncData()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                await SyncDataAsync();
                IsBusy = false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Each assignment raises PropertyChanged, so every append during a sync shows up in bound
        /// views as progress.
        /// </summary>
        public string ResultString
        {
            get { return resultString; }
            set
            {
                resultString = value;
                OnPropertyChanged("ResultString");
            }
        }

        public bool DeleteCacheVisible
        {
            get { return true; }
        }
        /// <summary>
        /// Returns true only when no entries remain unsynced; it returns false when offline, when a
        /// send or cache step throws, or when any entry is left over.
        /// </summary>
        public async Task<bool> SyncDataAsync()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        LocalRepository.IsSyncInProgress = true;
                        ResultString = "Starting Sync";
                        var dataStore = Akavache.BlobCache.LocalMachine;
                        // The cache is read once here; all later filtering works on this snapshot.
                        var dataList = await dataStore.GetAllObjects<CachedObject>().FirstOrDefaultAsync();
                        // OrderBy is stable, so the second sort wins: entries run grouped by type
                        // name, and within a type by the operation's name; entries with no type come
                        // first. The query is deferred and is re-run each time it is enumerated.
                        var dataToSync = dataList.Where(c => c.SyncResult == false).OrderBy(c => c.Operation.ToString()).OrderBy(c=>c.ObjectType?.Name);
                        foreach (var c in dataToSync)
                        {
                            // Entries with an empty Url or no type are never sent or marked, so
                            // they stay queued.
                            if (c.Url != string.Empty && c.ObjectType != null)
                            {
                                if (c.Operation == CacheOperation.Update)
                                {
                                    ResultString += "\n" + "Updating " + c.ObjectType.Name + " \n";
                                    var sendResult = await ZendeRexDataStore.UpdateRemoteObjectAsync(c.Url, c.Object);
                                    ResultString += sendResult;
                                    // Only the exact text "Success" marks an entry as synced; any
                                    // other reply keeps it queued for a later sync.
                                    if (sendResult=="Success")
                                    {
                                        c.SyncResult = true;
                                    }
                                }
                                // Create and Info operations are sent as a create.
                                if (c.Operation == CacheOperation.Create || c.Operation == CacheOperation.Info)
                                {
                                    ResultString += "\n" + "Creating " + c.ObjectType.Name + " \n";
                                    var sendResult = await ZendeRexDataStore.CreateRemoteObjectAsync(c.Url, c.Object);
                                    ResultString += sendResult;
                                    if (sendResult=="Success")
                                    {
                                        c.SyncResult = true;
                                    }

                                }
                            }
                        }
                        // Deferred, so it is evaluated after the send loop and filters on the
                        // SyncResult flags set there.
                        var unsyncedData = dataToSync.Where(c => c.SyncResult == false);
                        // The whole CachedObject set is cleared and then rebuilt from the
                        // leftovers. For example, with three unsynced entries of which two
                        // succeed, only one is written back.
                        await dataStore.InvalidateAllObjects<CachedObject>();
                        foreach (var c in unsyncedData)
                        {
                            // Keyed by Oid, so each entry keeps one slot and a second insert with
                            // the same Oid replaces the first.
                            await dataStore.InsertObject(c.Oid.ToString(), c);
                        }
                        ResultString+= "\nSync Completed";
                        LocalRepository.IsSyncInProgress = false;
                        if (unsyncedData.Count() > 0  )
                        {
                            return false;
                        }
                        else 
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Send failures are reported to App Center instead of propagating.
                        Crashes.TrackError(ex);
                        LocalRepository.IsSyncInProgress = false;
                        return false;
                    }
                }
                LocalRepository.IsSyncInProgress = false;
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Removes queued entries whether or not they were synced, so unsent changes are lost.
        /// </summary>
        public async Task DeleteCacheAsync()
        {
            try
            {
                await Akavache.BlobCache.LocalMachine.InvalidateAllObjects<CachedObject>();
                ResultString = "Cache Deleted";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
