/*
 * Acts as the app's gateway to the REST API and the Akavache caches. List reads go through
 * GetRemoteObjectsAsync, are cached under a fixed key per type by the Populate methods, and end up
 * in LocalRepository collections. Creates and updates go to the server when the device is
 * connected and LocalRepository.IsOnline is true; otherwise they are stored in
 * BlobCache.LocalMachine as CachedObject entries for a later sync. Each route is apiBaseAddress
 * plus a segment that GetURLPrefix picks from the model class name, and reads and writes send
 * App.Token as a bearer token. Authenticate must run first, because it sets
 * LocalRepository.IsOnline and fills App.Token and App.CurrentUser, which many queries embed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;

using AutoMapper;
using Akavache;

using Newtonsoft.Json;
using TorsaTo.Configuration;
using System.Net;
using TorsaTo.Models;
using ModernHttpClient;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using TorsaTo.Helpers;

namespace TorsaTo.Services
{
    /// <summary>
    /// Implements IZendeRexDataStore with no per-instance state beyond the two configured
    /// addresses. Everything it reads or changes lives in static App and LocalRepository members
    /// and in the Akavache caches, so two instances share the same data.
    /// </summary>
    public class ZendeRexDataStore : IZendeRexDataStore
    {
        /// <summary>
        /// Prefix for every API route built in this class, for example apiBaseAddress + "/Clients"
        /// for the client list.
        /// </summary>
        string apiBaseAddress;
        /// <summary>
        /// Used only by GetApiStatus, which appends "/swagger/index.html" to it to test whether the
        /// server answers at all.
        /// </summary>
        string apiBaseDomain;

        #region Constructors and Data Retrival

        /// <summary>
        /// Both values come from the IConfiguration service registered with DependencyService, so
        /// that service must be registered before this class is constructed. The values are read
        /// once here and kept for the life of the instance.
        /// </summary>
        public ZendeRexDataStore()
        {
            apiBaseAddress = DependencyService.Get<IConfiguration>().ApiBaseAddress;
            apiBaseDomain = DependencyService.Get<IConfiguration>().ApiBaseDomain;
        }

        /// <summary>
        /// Returns the deserialised list on a success status and null on any other status. It
        /// throws when offline, so callers must handle all three results. The Populate methods
        /// treat null as "clear the cached copy" and route exceptions to their empty error
        /// handlers.
        /// </summary>
        public async Task<IEnumerable<T>> GetRemoteObjectsAsync<T>(string slug = null)
        {
            try
            {
                // Both checks must pass: the device must report a connection, and
                // LocalRepository.IsOnline must be true. Authenticate sets IsOnline from the
                // swagger probe at login, so a server found unreachable then keeps every read on
                // the offline path until the next login.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected && LocalRepository.IsOnline)
                {
                    // A new client is built per call, and App.Token is read at call time, so a
                    // token replaced by a later login is picked up by the next request.
                    var _client = new HttpClient(new NativeMessageHandler());
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);

                    // The Create form of GetUrl gives the bare collection path with no Oid. For T
                    // = JobCard it returns "/JobCards", and a slug of "/open?userGuid=..." then
                    // makes the request apiBaseAddress + "/JobCards/open?userGuid=...".
                    var url = GetUrl<T>(CacheOperation.Create);
                    HttpResponseMessage response = await _client.GetAsync(apiBaseAddress + url + slug);

                    if (response.IsSuccessStatusCode)
                    {
                        // ContentLength can be null when the response has no length header; the
                        // value is only written to the console and does not affect the result.
                        var size = response.Content.Headers.ContentLength;
                        Console.WriteLine("Size of Call for " + url + " is " + size);
                        var json = await response.Content.ReadAsStringAsync();
                        // With NullValueHandling.Ignore, a JSON property whose value is null
                        // leaves the matching C# property at whatever the model's constructor or
                        // initialiser set.
                        var settings = new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        };
                        // A body of JSON null deserialises to null here as well, which callers
                        // cannot tell apart from a failed status.
                        return await Task.FromResult(JsonConvert.DeserializeObject<List<T>>(json, settings));
                    }
                    else if(response.StatusCode == HttpStatusCode.Unauthorized)
                    { 
                        // A 401 marks the session as unauthenticated for the rest of the app, and
                        // the null result makes the calling Populate method invalidate its cache
                        // key.
                        App.IsAuthenticated = false;
                        return null;
                    }
                    else
                    {
                        // Any other non-success status, such as 404 or 500, also yields null
                        // without raising or reporting anything.
                        return null;
                    }
                }
                else
                {
                    // The message ends in "No Internet", and the catch block below matches on that
                    // text. Changing the wording here would change how the failure is reported.
                    throw new Exception(GetUrl<T>(CacheOperation.Create) + ": No Internet");
                }
            }
            catch (Exception e)
            {
                // Offline failures are told apart from real errors only by the message text. Real
                // errors are reported to App Center and rethrown with their original stack;
                // offline ones are not reported.
                if(!e.Message.Contains("No Internet"))
                {
                    Crashes.TrackError(e);
                    throw;
                }
                else
                {
                    // The offline case is rethrown as a plain Exception carrying only the message.
                    // In GetAndFetchLatest callers, it reaches the empty error handler and the
                    // cached list stays in place.
                    throw new Exception(e.Message);
                }
            }
        }

        #endregion

        #region CRUD Methods
        //Creates Cached and Remote
        public async Task<string> CreateObjectAsync<T>(Object objectToCreate)
        {
            // Returns a status string rather than throwing for the offline no-Oid case. Any
            // exception, including a missing Oid property, is reported and rethrown.
            try
            {
                // Same gate as reads: device connectivity plus LocalRepository.IsOnline. When
                // either is false, the object is queued locally instead of posted.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected && LocalRepository.IsOnline)
                {
                    var url = GetUrl<T>(CacheOperation.Create);
                    // The object is posted to the collection path, for example "/JobCards" for T =
                    // JobCard, by CreateRemoteObjectAsync, which may still refuse when unsynced
                    // cached data exists.
                    return await CreateRemoteObjectAsync(url, objectToCreate);
                }
                else
                {
                    // Reads a public property named Oid by reflection on the runtime type. A type
                    // without one makes GetProperty return null, and the chained call throws into
                    // the catch below.
                    var objectOid = objectToCreate.GetType().GetProperty("Oid").GetValue(objectToCreate).ToString();
                    // Only an Oid whose string form is empty is refused. Everything else is queued
                    // through CreateCachedObjectAsync.
                    if (objectOid != string.Empty)
                    {
                        // The oid argument is passed along, but the queued entry's cache key is a
                        // fresh Guid chosen inside CreateCachedObjectAsync.
                        await CreateCachedObjectAsync<T>(objectToCreate,objectOid);

                        return "Successfully created cached object";
                    }
                    else
                    {
                        return "Failed to create cached object as it did not have an Oid";
                    }

                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// EndPoint is a path relative to apiBaseAddress and is expected to start with "/", because
        /// the failure alert drops its first character. It returns "Success", "Not Updated" or
        /// "Failed - " plus the response body.
        /// </summary>
        public async Task<string> CreateRemoteObjectAsync(string EndPoint, Object objectToCreate)
        {
            try
            {
                // The helper's answer decides whether a live write is allowed. Writing online
                // while queued offline changes remain would let those older changes later
                // overwrite newer server data when the sync replays them.
                var isDataCached = await CacheHelper.IsDataCached();

                //Before chancing updating online to make sure we dont need to swap online status need to check if we even have cached data
                if (isDataCached && LocalRepository.IsSyncInProgress == false)
                {
                    // The dialog is awaited, so the call does not return until the user dismisses
                    // it. While LocalRepository.IsSyncInProgress is true this branch is skipped,
                    // so writes made during a sync go straight to the server.
                    await Application.Current.MainPage.DisplayAlert("Cached data needs to be synced before you can update data online", "Please sync it before using the app in online mode", "Ok");
                    return "Not Updated";

                }
                else
                {
                    // Serialised with default Newtonsoft settings, so null properties are sent as
                    // JSON nulls, unlike reads, which ignore them.
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(objectToCreate), Encoding.UTF8, "application/json");

                    var _client = new HttpClient(new NativeMessageHandler());
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
                    // The token header is set on this client instance only; nothing here retries
                    // on a 401.
                    HttpResponseMessage result = await _client.PostAsync(apiBaseAddress + EndPoint, content);

                    // The body is read even on success so it can be put into the failure string
                    // below.
                    string resultContent = result.Content != null ? await result.Content.ReadAsStringAsync() : null;
                    string resultString = resultContent.ToString();
                    if (!result.IsSuccessStatusCode)
                    {
                        // The test uses the reason phrase text, not the status code. A 409 whose
                        // phrase reads "Conflict" is returned as "Success", so a create the server
                        // rejects as a conflict is treated as done. A 409 with any other phrase
                        // falls through to the failure path.
                        if(result.ReasonPhrase == "Conflict")
                        {
                            return "Success";
                        }
                        // The dialog is suppressed during a sync, so replaying many queued objects
                        // does not stack one alert per failure; the failure string is still
                        // returned.
                        if(!LocalRepository.IsSyncInProgress)
                        { 
                            // Substring(1) drops the leading slash for display, so "/Clients"
                            // shows as "Clients" in the message.
                            await Application.Current.MainPage.DisplayAlert("Save unsuccessful", $"Your requested changes to {EndPoint.Substring(1)} were unsuccessful. The error code is {result.StatusCode}", "Ok");
                        }
                        // Callers receive the raw server body after the "Failed - " prefix, for
                        // example "Failed - {\"error\":...}".
                        return "Failed - " + resultString;
                    }
                    return "Success";
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Chooses live or queued update with the same gate as CreateObjectAsync. Unlike create,
        /// the offline path needs no Oid check here, because UpdateCachedObjectAsync reads the Oid
        /// itself.
        /// </summary>
        public async Task<string> UpdateObjectAsync<T>(Object objectToUpdate)
        {
            try
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected && LocalRepository.IsOnline)
                {
                    // Passes typeof(T) rather than the object's runtime type, so the route comes
                    // from the generic argument the caller names.
                    return await UpdateRemoteObjectAsync(typeof(T), objectToUpdate);
                }
                else
                {
                    // The queued update is keyed by the object's Oid, so it replaces any earlier
                    // queued update for the same object; see UpdateCachedObjectAsync.
                    return await UpdateCachedObjectAsync<T>(objectToUpdate);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// The Oid is read through the given type, so objectToUpdate must be an instance of that
        /// type. Success returns "Successfully updated", not the "Success" returned by the string
        /// overload, and callers comparing results must expect both.
        /// </summary>
        public async Task<string> UpdateRemoteObjectAsync(Type type, Object objectToUpdate)
        {
            try
            {
                // Same guard as CreateRemoteObjectAsync: unsynced cached data blocks the live
                // update unless a sync is running.
                var isDataCached = await CacheHelper.IsDataCached();

                //Before chancing updating online to make sure we dont need to swap online status need to check if we even have cached data
                if (isDataCached && LocalRepository.IsSyncInProgress == false)
                {
                    await Application.Current.MainPage.DisplayAlert("Cached data needs to be synced before you can update data online", "Please sync it before using the app in online mode", "Ok");
                    return "Not Updated";

                }
                else
                {
                    // With no oid passed, the Update form of GetUrl returns the collection path
                    // with a trailing slash. For JobCard that is "/JobCards/", and the Oid is
                    // appended at the PUT below.
                    var EndPoint = GetUrl(type, CacheOperation.Update);
                    // A type without a public Oid property makes GetProperty return null; the
                    // resulting exception is reported and rethrown by the catch.
                    var OidValue = type.GetProperty("Oid").GetValue(objectToUpdate);
                    string Oid = OidValue.ToString();

                    HttpContent content = new StringContent(JsonConvert.SerializeObject(objectToUpdate), Encoding.UTF8, "application/json");

                    var _client = new HttpClient(new NativeMessageHandler());
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
                    // The final address is apiBaseAddress + "/JobCards/" + the object's Oid, so
                    // the server identifies the record from the path as well as from the body.
                    HttpResponseMessage result = await _client.PutAsync(apiBaseAddress + EndPoint + Oid, content);

                    string resultContent = result.Content != null ? await result.Content.ReadAsStringAsync() : null;
                    string resultString = resultContent.ToString();
                    if (!result.IsSuccessStatusCode)
                    {
                        if(!LocalRepository.IsSyncInProgress)
                        { 
                            // This overload's alert includes the full server response, which the
                            // create and string-url update alerts leave out.
                            await Application.Current.MainPage.DisplayAlert("Save unsuccessful", $"Your requested changes to {EndPoint.Substring(1)} were unsuccessful. The error code is {result.StatusCode}. Full error: {resultString}", "Ok");
                        }
                        return "Failed - " + resultString;
                    }
                    return "Successfully updated";
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// The caller supplies the complete relative path including any Oid, for example
        /// "/JobCardItems/" + oid. The guard, serialisation and failure handling match the Type
        /// overload, but success returns "Success".
        /// </summary>
        public async Task<string> UpdateRemoteObjectAsync(string url, Object objectToUpdate)
        {
            try
            {
                // Unsynced cached data blocks this write too unless
                // LocalRepository.IsSyncInProgress is true.
                var isDataCached = await CacheHelper.IsDataCached();

                //Before chancing updating online to make sure we dont need to swap online status need to check if we even have cached data
                if (isDataCached && LocalRepository.IsSyncInProgress == false)
                {
                    await Application.Current.MainPage.DisplayAlert("Cached data needs to be synced before you can update data online", "Please sync it before using the app in online mode", "Ok");
                    return "Not Updated";

                }
                else
                {
                    HttpContent content = new StringContent(JsonConvert.SerializeObject(objectToUpdate), Encoding.UTF8, "application/json");

                    var _client = new HttpClient(new NativeMessageHandler());
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
                    // The url is used as given after apiBaseAddress, so a missing leading slash
                    // would join the two without a separator.
                    HttpResponseMessage result = await _client.PutAsync(apiBaseAddress + url , content);

                    string resultContent = result.Content != null ? await result.Content.ReadAsStringAsync() : null;
                    string resultString = resultContent.ToString();
                    if (!result.IsSuccessStatusCode)
                    {
                        if(!LocalRepository.IsSyncInProgress)
                        { 
                            // Substring(1) assumes the url is at least one character long and
                            // starts with "/".
                            await Application.Current.MainPage.DisplayAlert("Save unsuccessful", $"Your requested changes to {url.Substring(1)} were unsuccessful. The error code is {result.StatusCode}", "Ok");
                        }
                        return "Failed - " + resultString;
                    }
                    return "Success";
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Queues an update for a later sync. The cache key is the object's Oid string, so a second
        /// offline update of the same object replaces the first entry rather than adding another.
        /// DeleteCachedObjectAsync removes entries by that same key.
        /// </summary>
        public async Task<string> UpdateCachedObjectAsync<T>(Object objectToUpdate)
        {
            try
            {
                // The Oid is read from the runtime type here, unlike the remote path, which uses
                // typeof(T). It becomes both the cache key and the last segment of the stored Url.
                var objectOid = objectToUpdate.GetType().GetProperty("Oid").GetValue(objectToUpdate).ToString();
                //dont know why it does not persist to the database, but the blob cache does not seem to recognise changed objects so we create a new one
                var cachedObject = new CachedObject
                {
                    Oid = Guid.NewGuid(),
                    Object = objectToUpdate,
                    Operation = CacheOperation.Update,
                    Url = GetUrl<T>(CacheOperation.Update, objectOid),
                    ObjectType = typeof(T),
                    SyncResult = false
                };

                // For a JobCardNote with Oid X, the entry is stored under key X and its Url is
                // "/JobCardNotes/X", ready to be replayed as a PUT.
                await BlobCache.LocalMachine.InsertObject(objectOid, cachedObject);
                return "Success";
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Queues a create for a later sync. Each call stores under a new random Guid key, so two
        /// offline creates of the same object become two entries. A queued create also cannot be
        /// found later by the object's Oid.
        /// </summary>
        public async Task CreateCachedObjectAsync<T>(object objectToAdd, string oid)
        {
            try
            {
                // The cast to T throws InvalidCastException when the object is not a T; the
                // exception is reported and rethrown. The stored Url is the bare collection path,
                // for example "/JobCards".
                var cachedObject = new CachedObject { Oid = Guid.NewGuid(), Object = (T)objectToAdd, Operation = CacheOperation.Create, Url = GetUrl<T>(CacheOperation.Create), ObjectType = typeof(T), SyncResult = false };                    

                // This key is a second fresh Guid, separate from the CachedObject's own Oid
                // generated on the line above.
                await BlobCache.LocalMachine.InsertObject(Guid.NewGuid().ToString(), cachedObject);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }
        /// <summary>
        /// This method returns the url for the provided operation type in a safe, generic way. Currently being used detect the operation type and cache where the object tyoe is Type
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="oid"></param>
        /// <returns></returns>
        private string GetUrl<T>(CacheOperation Operation, string oid = null)
        {
            // Update gives "/Prefix/oid" and Create gives "/Prefix"; any other operation,
            // including Delete, leaves the result as the empty string. For T = JobCardItem and oid
            // "A1", Update gives "/JobCardItems/A1".
            string result = "";

            // Only the short class name is used, so the type's namespace does not matter, but the
            // name must match a case in GetURLPrefix or that method throws.
            string className = typeof(T).Name;

            if(Operation == CacheOperation.Update)
            {
                var objectUrl = GetURLPrefix(className);
                result = "/" + objectUrl + "/" + oid;
            }

            if(Operation == CacheOperation.Create)
            {                                        
                var objectUrl = GetURLPrefix(className);
                result = "/" + objectUrl;
            }

            return result;
        }

        /// <summary>
        /// This method returns the url for the provided operation type in a safe, generic way. Currently being used detect the operation type and cache where the object tyoe is Type
        /// </summary>
        /// <param name="Operation"></param>
        /// <param name="oid"></param>
        /// <returns></returns>
        private string GetUrl(Type type, CacheOperation Operation, string oid = null)
        {
            // Unlike the generic overload, this one also builds Delete routes. Called without an
            // oid it ends in "/", and the callers append the Oid themselves.
            string result = "";

            string className = type.Name;

            // Update and Delete share one route shape, "/Prefix/oid"; only the HTTP verb chosen by
            // the caller differs.
            if (Operation == CacheOperation.Update || Operation == CacheOperation.Delete)
            {
                var objectUrl = GetURLPrefix(className);
                result = "/" + objectUrl + "/" + oid;
            }

            if (Operation == CacheOperation.Create)
            {
                var objectUrl = GetURLPrefix(className);
                result = "/" + objectUrl;
            }

            return result;
        }

        /// <summary>
        /// Maps a model class name to the API's route segment. Most names gain an "s", but several
        /// are passed through unchanged, such as Settings, Status, Equipment, JobCardEquipment,
        /// FaultType and QuantityOnHand, so the route cannot be derived by rule.
        /// </summary>
        private string GetURLPrefix(string objectName)
        {
            switch (objectName)
            {
                case "User":
                    return "Users";
                case "Settings":
                    return "Settings";
                case "Client":
                    return "Clients";
                case "ClientContact":
                    return "ClientContacts";
                case "JobCard":
                    return "JobCards";
                case "Team":
                    return "Teams";
                case "Employee":
                    return "Employees";
                case "TeamEmployee":
                    return "TeamEmployees";
                case "Location":
                    return "Locations";
                case "Status":
                    return "Status";
                case "JobCardItem":
                    return "JobCardItems";
                case "JobType":
                    return "JobTypes";
                case "JobCardChecklist":
                    return "JobCardChecklists";
                case "JobCardChecklistItem":
                    return "JobCardChecklistItems";
                case "JobCardNote":
                    return "JobCardNotes";
                case "JobCardTimeLog":
                    return "JobCardTimeLogs";
                case "JobCardImage":
                    return "JobCardImages";
                case "Item":
                    return "Items";
                case "InventoryLocation":
                    return "InventoryLocations";
                case "JobCardSignature":
                    return "JobCardSignatures";
                case "JobCardEquipment":
                    return "JobCardEquipment";
                case "Equipment":
                    return "Equipment";
                case "FaultType":
                    return "FaultType";
                case "ChildItem":
                    return "ChildItems";
                case "Checklist":
                    return "Checklists";
                case "Make":
                    return "Makes";
                case "Model":
                    return "Models";
                case "EquipmentType":
                    return "EquipmentTypes";
                case "MobilePropertyOverride":
                    return "MobilePropertyOverrides";
                case "QuantityOnHand":
                    return "QuantityOnHand";
                case "StockTake":
                    return "StockTakes";
                case "StockTakeItem":
                    return "StockTakeItems";
                case "MassInventoryMovement":
                    return "MassInventoryMovements";
                case "MassInventoryMovementItem":
                    return "MassInventoryMovementItems";
                default:
                    // A model type with no case here fails every read, create and update that
                    // builds its URL, so a new model needs an entry before it can be used.
                    throw new Exception(objectName + ": No class with that name in the GetURLPrefix mapping");
            }
        }

        /// <summary>
        /// Checks only device connectivity, not LocalRepository.IsOnline. There is no try block
        /// here, so exceptions from DeleteRemoteObjectAsync, already reported there, reach the
        /// caller.
        /// </summary>
        public async Task<string> DeleteObjectAsync<T>(Object objectToDelete)
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                return await DeleteRemoteObjectAsync(typeof(T), objectToDelete);
            }
            else
            {
                //We return here as we currently do not use the cache to do deletes on Mobile
                return "Success";
            }
        }

        /// <summary>
        /// Removes the cache entry keyed by the object's Oid. That key matches entries written by
        /// UpdateCachedObjectAsync but not the random keys of queued creates. Failures are reported
        /// and turned into "Failure" instead of being thrown.
        /// </summary>
        public async Task<string> DeleteCachedObjectAsync<T>(Object objectToDelete)
        {
            try
            {
                var objectOid = objectToDelete.GetType().GetProperty("Oid").GetValue(objectToDelete).ToString();

                await BlobCache.LocalMachine.InvalidateObject<CachedObject>(objectOid);

                return "Success";

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return "Failure";
            }
        }

        /// <summary>
        /// Unlike create and update, a remote delete has no unsynced-data guard and shows no
        /// dialog. Failures come back only in the returned "Failed - " string.
        /// </summary>
        public async Task<string> DeleteRemoteObjectAsync(Type type , Object objectToDelete)
        {
            try
            {
                // For TeamEmployee this yields "/TeamEmployees/", and the Oid appended in the
                // DELETE below completes the path.
                var EndPoint = GetUrl(type, CacheOperation.Delete);
                var OidValue = type.GetProperty("Oid").GetValue(objectToDelete);
                string Oid = OidValue.ToString();

                var _client = new HttpClient(new NativeMessageHandler());
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.Token);
                HttpResponseMessage result = await _client.DeleteAsync(apiBaseAddress + EndPoint + Oid);

                string resultContent = result.Content != null ? await result.Content.ReadAsStringAsync() : null;
                // The body is kept only to build the failure string; a successful delete returns
                // the fixed text below.
                string resultString = resultContent.ToString();

                if (!result.IsSuccessStatusCode)
                {
                    return "Failed - " + resultString;
                }

                return "Successfully deleted";

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }
        #endregion

        #region LocalRepository Polulation

        /// <summary>
        /// Each Populate call subscribes and returns at once, so the lists load concurrently and
        /// this method returns before any data arrives; the order here only affects which
        /// subscription starts first. Several of them use App.CurrentUser, so this must follow
        /// authentication. A Populate call that rethrows skips every call listed after it, and that
        /// exception is only reported here.
        /// </summary>
        public void PopulateLists()
        {
            try
            {
                PopulateEmployeeList();
                PopulateJobCardTeamEmployeeList();
                PopulateJobCardList();
                PopulateClientList();
                PopulateStatusList();
                PopulateJobTypeList();
                PopulateLocationList();
                PopulateMakeList();
                PopulateModelList();
                PopulateEquipmentTypeList();
                PopulateClientContactList();
                PopulateChecklistList();
                PopulateTeamList();
                PopulateJobCardItems();
                PopulateChildItems();
                PopulateItemList();
                PopulateInventoryLocationList();
                PopulateEquipmentList();
                PopulateFaultTypeList();
                PopulateMobilePropertyOverrideList();
                PopulateStockTakeList();
                PopulateStockTakeItemList();
                PopulateMassInventoryMovementList();
                PopulateMassInventoryMovementItemList();
                PopulateQuantityOnHand();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        #endregion LocalRepository Polulation
        #region Client
        public async Task<IEnumerable<Client>> GetRemoteClientsAsync()
        {
            // The same wrapper shape repeats for each type: the fetch function handed to
            // GetAndFetchLatest, returning null or throwing as GetRemoteObjectsAsync does.
            return await GetRemoteObjectsAsync<Client>();
        }

        /// <summary>
        /// Posts straight to the server, skipping the connectivity check and offline queue that
        /// CreateClientAsync goes through.
        /// </summary>
        public async Task CreateRemoteClientAsync(Client client)
        {

            await CreateRemoteObjectAsync("/Clients", client);
        }

        public async Task CreateClientAsync(Client client)
        {            
            // Goes through CreateObjectAsync, so offline the client is queued and the method still
            // completes without error.
            await CreateObjectAsync<Client>(client);
        }

        public async Task UpdateClientAsync(Client client)
        {            
            await UpdateObjectAsync<Client>(client);
        }

        public void PopulateClientList()
        {          
            try
            {
                // BlobCache.LocalMachine is the cache every Populate method and every queued write
                // uses; only credentials, token and user live in BlobCache.Secure.
                var cache = BlobCache.LocalMachine;

                // GetAndFetchLatest first emits any cached "clients" value, then runs the fetch
                // whenever the predicate is true. Now minus the cached timestamp is positive for
                // any earlier write, so a fetch happens on every call. The fetched list is stored
                // under the key and emitted too, which means the handler can run twice per call.
                cache.GetAndFetchLatest("clients", GetRemoteClientsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedClients =>
                    {
                        // A null fetch, from an error status or a 401, clears the cached copy so a
                        // later start does not show data that is known to be stale; the lists in
                        // memory stay as they are. A fetch that throws (offline, for example) ends
                        // in the empty error handler, which keeps them too.
                        if (subscribedClients == null)
                        {
                            cache.Invalidate("clients");
                            return;
                        }
                        LocalRepository.ClientList = new ObservableCollection<Client>(subscribedClients);
                        // Builds the name list in the same order as ClientList, skipping clients
                        // whose FullName is empty.
                        LocalRepository.ClientFullNameList = new ObservableCollection<string>(LocalRepository.ClientList.Where(l => l.FullName != string.Empty).Select(l => l.FullName).ToList());
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }
        #endregion Client
        #region MobilePropertyOverride
        public async Task<IEnumerable<MobilePropertyOverride>> GetRemoteMobilePropertyOverridesAsync()
        {
            return await GetRemoteObjectsAsync<MobilePropertyOverride>();
        }

        /// <summary>
        /// Follows the same cached-then-fetched flow as PopulateClientList, keyed
        /// "mobilePropertyOverrides".
        /// </summary>
        public void PopulateMobilePropertyOverrideList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("mobilePropertyOverrides", GetRemoteMobilePropertyOverridesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedMobilePropertyOverrides =>
                    {
                        if (subscribedMobilePropertyOverrides == null)
                        {
                            cache.Invalidate("mobilePropertyOverrides");
                            return;
                        }
                        LocalRepository.MobilePropertyOverrideList = new ObservableCollection<MobilePropertyOverride>(subscribedMobilePropertyOverrides);
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }
        #endregion Client

        #region JobCardNotes

        /// <summary>
        /// Requests "/JobCardNotes/mine?userGuid=" plus the current user's Oid. App.CurrentUser
        /// must be set by authentication first, or reading its Oid throws.
        /// </summary>
        public async Task<IEnumerable<JobCardNote>> GetRemoteJobCardNotesAsync()
        {
            return await GetRemoteObjectsAsync<JobCardNote>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        /// <summary>
        /// A note whose Oid is already in the list is ignored entirely, with no cache write and no
        /// server call. Otherwise the whole in-memory list replaces the "jobCardNotes" cache entry
        /// before the note is created, so it survives a restart even when the create is only
        /// queued.
        /// </summary>
        public async Task AddNoteAsync(JobCardNote jobCardNote)
        {
            
            if (LocalRepository.JobCardNotesFull.FirstOrDefault(n => n.Oid == jobCardNote.Oid) == null)
            { 
                LocalRepository.JobCardNotesFull.Add(jobCardNote);
                // Uses the same key PopulateJobCardNotes reads, so the next GetAndFetchLatest
                // emits this list until a successful fetch replaces it.
                await BlobCache.LocalMachine.Invalidate("jobCardNotes");
                await BlobCache.LocalMachine.InsertObject("jobCardNotes", LocalRepository.JobCardNotesFull);
                await CreateObjectAsync<JobCardNote>(jobCardNote);
            }
        }

        /// <summary>
        /// The local list and cache are rewritten before UpdateObjectAsync runs, so the change is
        /// kept locally even if the server update fails or is queued. When no note with that Oid is
        /// found, Remove gets null and does nothing, and the note is simply appended.
        /// </summary>
        public async Task UpdateNoteAsync(JobCardNote jobCardNote)
        {
            // Remove and then Add moves the note to the end of the list. Remove finds it by Oid,
            // because a notes refresh may have replaced the stored copy since it was listed.
            LocalRepository.JobCardNotesFull.Remove(LocalRepository.JobCardNotesFull.FirstOrDefault(n => n.Oid == jobCardNote.Oid));
            LocalRepository.JobCardNotesFull.Add(jobCardNote);
            await BlobCache.LocalMachine.Invalidate("jobCardNotes");
            // Saves the full list, not just the one note, so the cached copy always matches
            // LocalRepository.JobCardNotesFull at this point.
            await BlobCache.LocalMachine.InsertObject("jobCardNotes", LocalRepository.JobCardNotesFull);
            await UpdateObjectAsync<JobCardNote>(jobCardNote);
        }

        /// <summary>
        /// Unlike PopulateClientList, a synchronous failure here is reported but not rethrown, so a
        /// caller such as GetRemoteJobCardsAsync carries on.
        /// </summary>
        public void PopulateJobCardNotes()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobCardNotes", GetRemoteJobCardNotesAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardNotes => {
                    if (subscribedJobCardNotes == null)
                    {
                        cache.Invalidate("jobCardNotes");
                        return;
                    }
                    LocalRepository.JobCardNotesFull = new ObservableCollection<JobCardNote>(subscribedJobCardNotes);
                }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion JobCardNotes

        #region Make
        public async Task<IEnumerable<Make>> GetRemoteMakesAsync()
        {
            return await GetRemoteObjectsAsync<Make>();
        }

        /// <summary>
        /// Has no try block, so a synchronous failure from the cache call propagates to
        /// PopulateLists. Fetch errors still end in the empty error handler.
        /// </summary>
        public void PopulateMakeList()
        {
            var cache = BlobCache.LocalMachine;

            cache.GetAndFetchLatest("makes", GetRemoteMakesAsync,
                offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedMakes =>
                {
                    if (subscribedMakes == null)
                    {
                        cache.Invalidate("makes");
                        return;
                    }                                       
                    // Sorted by Name ascending; the inner ObservableCollection only wraps the
                    // result so it can be ordered.
                    LocalRepository.MakeList = new ObservableCollection<Make>(new ObservableCollection<Make>(subscribedMakes).OrderBy(j => j.Name));
                }, ex => { });
        }
        #endregion Make

        #region Model
        public async Task<IEnumerable<Model>> GetRemoteModelsAsync()
        {
            return await GetRemoteObjectsAsync<Model>();
        }

        public void PopulateModelList()
        {
            var cache = BlobCache.LocalMachine;

            // Same shape as PopulateMakeList, keyed "models" and sorted by Name ascending.
            cache.GetAndFetchLatest("models", GetRemoteModelsAsync,
                offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedModels =>
                {
                    if (subscribedModels == null)
                    {
                        cache.Invalidate("models");
                        return;
                    }
                    LocalRepository.ModelList = new ObservableCollection<Model>(new ObservableCollection<Model>(subscribedModels).OrderBy(j => j.Name));
                }, ex => { });
        }
        #endregion Model

        #region EquipmentType
        public async Task<IEnumerable<EquipmentType>> GetRemoteEquipmentTypesAsync()
        {
            return await GetRemoteObjectsAsync<EquipmentType>();
        }

        public void PopulateEquipmentTypeList()
        {
            var cache = BlobCache.LocalMachine;

            // Same shape again, keyed "equipmentTypes" and sorted by Type ascending.
            cache.GetAndFetchLatest("equipmentTypes", GetRemoteEquipmentTypesAsync,
                offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedEquipmentTypes =>
                {
                    if (subscribedEquipmentTypes == null)
                    {
                        cache.Invalidate("equipmentTypes");
                        return;
                    }
                    LocalRepository.EquipmentTypeList = new ObservableCollection<EquipmentType>(new ObservableCollection<EquipmentType>(subscribedEquipmentTypes).OrderBy(j => j.Type));
                }, ex => { });
        }
        #endregion EquipmentType

        #region Authentication
        /// <summary>
        /// Login chain: fetch the user's databases, take a token for the first one, start loading
        /// settings, then look up the user record. On success it stores credentials, token and user
        /// in BlobCache.Secure for later offline logins. It returns false for no databases or an
        /// empty token, and throws when the user cannot be found.
        /// </summary>
        public async Task<bool> RemoteAuthenticate(Credentials credentials)
        {
            try
            {
                var clientApplications = await GetDatabases(credentials);
                // Assigned before the null check, so App.clientApplications becomes null after a
                // failed database lookup.
                App.clientApplications = clientApplications;

                if (clientApplications != null)
                {
                    if(clientApplications.Count() > 0)
                    { 
                        // Only the first database is used here; the two-argument Authenticate
                        // overload exists for logging in to another one.
                        App.Token = GetToken(credentials.Username, credentials.Password, clientApplications.FirstOrDefault().Database);

                        // GetToken returns the raw response body; an empty body means no token,
                        // and the login fails without changing App.IsAuthenticated.
                        if (App.Token != string.Empty)
                        {
                            // Started after App.Token is set, because the settings fetch sends it
                            // as the bearer token; it is not awaited, so App.Settings may still be
                            // loading when this method returns.
                            PopulateSettings();
                            // Also needs App.Token, since GetCurrentUser reads through the
                            // authorised list endpoint.
                            App.CurrentUser = await GetCurrentUser(credentials);

                            if (App.CurrentUser == null)
                            {
                                throw new Exception("Cannot find " + credentials.Username + " in the local database");
                            }
                            var user_guid = App.CurrentUser.Oid.ToString();
                            App.IsAuthenticated = true;

                            App.Credentials = credentials;

                            try
                            {
                                // These three entries are exactly what CachedAuthenticate reads
                                // back. A failure to save them is reported, but the online login
                                // still succeeds, leaving the next offline login without them.
                                await BlobCache.Secure.InsertObject("credentials", credentials);
                                await BlobCache.Secure.InsertObject("token", App.Token);
                                await BlobCache.Secure.InsertObject("user", App.CurrentUser);
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        App.IsAuthenticated = false;
                        return false;
                    }
                }
                else
                {
                    App.IsAuthenticated = false;
                    return false;
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Offline login: succeeds only when stored credentials exist and match, with the username
        /// compared case-insensitively and the password exactly. It restores App.Token and
        /// App.CurrentUser but leaves App.IsAuthenticated and App.Credentials unchanged.
        /// </summary>
        public async Task<bool> CachedAuthenticate(Credentials credentials)
        { 
            try
            {              
                try
                { 
                    // Akavache's GetObject signals a missing key with an exception, so a device
                    // that never logged in online also ends in the inner catch and sees the
                    // connectivity alert.
                    var storedCredentials = await BlobCache.Secure.GetObject<Credentials>("credentials").FirstOrDefaultAsync();

                    if (storedCredentials == null || credentials == null
                        || !string.Equals(storedCredentials.Username, credentials.Username, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(storedCredentials.Password, credentials.Password, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    var token = await BlobCache.Secure.GetObject<string>("token").FirstOrDefaultAsync();
                    var user = await BlobCache.Secure.GetObject<User>("user").FirstOrDefaultAsync();

                    // The fetch inside fails offline, so App.Settings comes only from the settings
                    // stored by an earlier online session, or stays unset if there are none.
                    PopulateSettings();

                    App.Token = token;

                    App.CurrentUser = user;

                    return true;
                }
                catch(Exception)
                {
                    //Seems to fire in the event of no connectivity
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "Alert", "Your device is not connected. Please make sure it has a connection and is not in flight mode"));
                    // Returned after the alert is posted to the main thread; exceptions from the
                    // inner block never reach the outer catch or App Center.
                    return false;
                }
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Decides between online and offline login and records the outcome in
        /// LocalRepository.IsOnline. That value gates every later read and write, so it reflects
        /// the server's reachability at login time, not later.
        /// </summary>
        public async Task<bool> Authenticate(Credentials credentials)
        {
            try
            {
                bool authSuccess = false;

                if(Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                { 
                    // A connected device whose server does not answer the swagger probe is treated
                    // as offline and logs in from the secure cache.
                    LocalRepository.IsOnline = await GetApiStatus();

                    if (LocalRepository.IsOnline == true)
                    {
                        authSuccess = await RemoteAuthenticate(credentials);
                    }
                    else
                    {
                        authSuccess = await CachedAuthenticate(credentials);
                    }
                }
                else
                {
                    LocalRepository.IsOnline = false;
                    authSuccess = await CachedAuthenticate(credentials);
                }

                return authSuccess;

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task<bool> Authenticate(Credentials credentials, string database)
        {
            // Fetches a token for a caller-chosen database, typically one of
            // App.clientApplications. This call sits outside the try, so a token failure throws to
            // the caller, while a missing user returns false.
            App.Token = GetToken(credentials.Username, credentials.Password, database);

            if (App.Token != string.Empty)
            {
                try
                {
                    // Starts the settings load with the new token, as RemoteAuthenticate does,
                    // without waiting for it.
                    PopulateSettings();

                    App.CurrentUser = await GetCurrentUser(credentials);

                    if (App.CurrentUser == null)
                    {
                        throw new Exception("Cannot find " + credentials.Username + " in the local database");
                    }
                    var user_guid = App.CurrentUser.Oid.ToString();
                    App.IsAuthenticated = true;

                    // Unlike RemoteAuthenticate, nothing is written to BlobCache.Secure here, so a
                    // later offline login still uses whatever an earlier RemoteAuthenticate
                    // stored.
                    App.Credentials = credentials;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Treats the API as reachable only when its swagger page returns a success status. A
        /// network error counts as unreachable.
        /// </summary>
        public async Task<bool> GetApiStatus()
        {

            // Any exception, such as DNS failure or timeout, is reported and falls through to the
            // false result below.
            try
            {
                // A plain HttpClient without the native handler or a bearer token is used, since
                // only the status code of the swagger page matters.
                var httpClient = new HttpClient();

                var apiCall = await httpClient.GetAsync(apiBaseDomain + "/swagger/index.html");

                if ( apiCall.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Sends the username and password as request headers on a GET to "/Authentication". Only
        /// an exact 200 is deserialised; any other status, including other 2xx codes, returns null,
        /// which RemoteAuthenticate treats as a failed login.
        /// </summary>
        public async Task<IEnumerable<ClientApplication>> GetDatabases(Credentials credentials)
        {
            try
            {
                var client = new HttpClient();               
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, apiBaseAddress + "/Authentication");
                request.Headers.Add("username", credentials.Username );
                request.Headers.Add("password", credentials.Password);

                HttpResponseMessage response = await client.SendAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // The list comes back as a List of ClientApplication; RemoteAuthenticate uses
                    // the Database of its first element.
                    return await Task.FromResult(JsonConvert.DeserializeObject<List<ClientApplication>>(json));
                }
                else
                {
                    return null;
                }
                
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously through WebClient and blocks the calling thread until the server
        /// answers. The credentials and database name travel as headers, and the whole response
        /// body is returned as the token string.
        /// </summary>
        public string GetToken(string username, string password, string database)
        {
            try
            {
                var webclient = new WebClient();

                webclient.Headers.Add("Content-Type", "application/json");
                webclient.Headers.Add("username", username);
                webclient.Headers.Add("password", password);
                webclient.Headers.Add("database", database);

                return webclient.UploadString(apiBaseAddress + "/Authentication", "POST");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                // Rethrows as a new Exception carrying only the message, so callers lose the
                // original exception type, such as WebException with its status.
                throw new Exception(e.Message);
            }
        }

        public async Task<User> GetCurrentUser(Credentials credentials)
        {
            // Builds an OData filter comparing lower-cased emails. The username is lower-cased,
            // single quotes are doubled for OData, then the value is URL-escaped; for o'neil the
            // value becomes o''neil before escaping. The first matching user is returned, or null
            // when none match.
            return (await GetRemoteObjectsAsync<User>("?$filter=tolower(email) eq '" + Uri.EscapeDataString(credentials.Username.ToLower().Replace("'", "''")) + "'")).FirstOrDefault();
        }
        #endregion Authentication

        #region JobCard
        /// <summary>
        /// Each job card refresh first starts six dependent loads (team employees, equipment,
        /// checklists, notes, time logs and images), so they are refetched whenever the job card
        /// list is. PopulateJobCardTeamEmployeeList therefore also runs twice during PopulateLists.
        /// </summary>
        public async Task<IEnumerable<JobCard>> GetRemoteJobCardsAsync()
        {
            PopulateJobCardTeamEmployeeList();

            PopulateJobCardEquipment();

            PopulateJobCardChecklists();

            PopulateJobCardNotes();
            PopulateJobCardTimeLogs();
            PopulateJobCardImages();
           // Requests "/JobCards/open?userGuid=" plus the current user's Oid.
           return await GetRemoteObjectsAsync<JobCard>("/open?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public void PopulateJobCardList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                // The dependent loads above start only when GetAndFetchLatest actually calls the
                // fetch, not when it emits the cached list.
                cache.GetAndFetchLatest("jobCards", GetRemoteJobCardsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCards =>
                    {
                        if (subscribedJobCards == null)
                        {
                            cache.Invalidate("jobCards");
                            return;
                        }

                        //Order By BookedTime Descending
                        LocalRepository.JobCardList = new ObservableCollection<JobCard>(new ObservableCollection<JobCard>(subscribedJobCards).OrderByDescending(j => j.BookedTime));
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task CreateJobCardAsync(JobCard jobCard)
        {
            await CreateObjectAsync<JobCard>(jobCard);
        }

        /// <summary>
        /// Sets the card's colour from the status list before saving, so the colour stored with the
        /// card matches its current Status.
        /// </summary>
        public async Task UpdateJobCardAsync(JobCard jobCard)
        {
            jobCard.StatusColor = GetStatusColor(jobCard);
            await UpdateObjectAsync<JobCard>(jobCard);
        }
        #endregion JobCard

        #region Location
        public async Task<IEnumerable<Location>> GetRemoteLocationsAsync()
        {
            return await GetRemoteObjectsAsync<Location>();
        }

        /// <summary>
        /// Synchronous failures are reported and not rethrown, unlike PopulateClientList, so
        /// PopulateLists continues past this call.
        /// </summary>
        public void PopulateLocationList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("locations", GetRemoteLocationsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedLocations =>
                    {
                        if (subscribedLocations == null)
                        {
                            cache.Invalidate("locations");
                            return;
                        }
                        LocalRepository.LocationList = new ObservableCollection<Location>(subscribedLocations);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion Location

        #region ClientContact
        public async Task<IEnumerable<ClientContact>> GetRemoteClientContactsAsync()
        {
            return await GetRemoteObjectsAsync<ClientContact>();
        }

        /// <summary>
        /// Same cached-then-fetched flow, keyed "clientContacts", with no ordering applied.
        /// </summary>
        public void PopulateClientContactList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("clientContacts", GetRemoteClientContactsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedClientContacts =>
                    {
                        if (subscribedClientContacts == null)
                        {
                            cache.Invalidate("clientContacts");
                            return;
                        }
                        LocalRepository.ClientContactList = new ObservableCollection<ClientContact>(subscribedClientContacts);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion ClientContact      

        #region Checklist
        public async Task<IEnumerable<Checklist>> GetRemoteChecklistsAsync()
        {
            return await GetRemoteObjectsAsync<Checklist>();
        }

        /// <summary>
        /// Keyed "checklists"; synchronous errors are reported and not rethrown.
        /// </summary>
        public void PopulateChecklistList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("checklists", GetRemoteChecklistsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedChecklists =>
                    {
                        if (subscribedChecklists == null)
                        {
                            cache.Invalidate("checklists");
                            return;
                        }
                        LocalRepository.ChecklistList = new ObservableCollection<Checklist>(subscribedChecklists);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion ClientContact  

        #region Item
        public async Task<IEnumerable<Item>> GetRemoteItemsAsync()
        {
            return await GetRemoteObjectsAsync<Item>();
        }

        /// <summary>
        /// Same request as GetRemoteItemsAsync; it touches neither the cache nor LocalRepository.
        /// </summary>
        public async Task<IEnumerable<Item>> GetItemsAsync()
        {
            return await GetRemoteObjectsAsync<Item>();
        }

        /// <summary>
        /// A synchronous failure is reported and rethrown, which stops PopulateLists from starting
        /// the lists after it.
        /// </summary>
        public void PopulateItemList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("items", GetRemoteItemsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedItems =>
                    {
                        if (subscribedItems == null)
                        {
                            cache.Invalidate("items");
                            return;
                        }
                        LocalRepository.ItemList = new ObservableCollection<Item>(subscribedItems);
                        // Each entry joins stock code and description with " -:- ", for example
                        // "A100 -:- Bolt", in the same order as ItemList.
                        LocalRepository.StockCodeList = new ObservableCollection<string>(LocalRepository.ItemList.Select(l => l.StockCode + " -:- " + l.Description).ToList());
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }
        #endregion Items

        #region JobCardItems
        public async Task<IEnumerable<JobCardItem>> GetJobCardItemsAsync(Guid jobCardOid)
        {
            // Appends an OData filter to "/JobCardItems", giving "?$filter=JobCard eq " plus the
            // Guid in its default hyphenated form, unquoted.
            return await GetRemoteObjectsAsync<JobCardItem>(string.Format("?$filter=JobCard eq {0}", jobCardOid));
        }

        public async Task<IEnumerable<JobCardItem>> GetRemoteJobCardItemsAsync()
        {
            return await GetRemoteObjectsAsync<JobCardItem>();
        }

        public async Task<IEnumerable<JobCardItem>> GetRemoteJobCardItemsByJobCardAsync(Guid id)
        {
            // Uses the path form "/JobCardItems/jobcard/" plus the id instead of a filter.
            return await GetRemoteObjectsAsync<JobCardItem>($"/jobcard/{id}");
        }

        /// <summary>
        /// Loads every job card item without a user filter into JobCardItemsFull under the
        /// "jobCardItems" key.
        /// </summary>
        public void PopulateJobCardItems()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobCardItems", GetRemoteJobCardItemsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardItems =>
                    {
                        if (subscribedJobCardItems == null)
                        {
                            cache.Invalidate("jobCardItems");
                            return;
                        }
                        LocalRepository.JobCardItemsFull = new ObservableCollection<JobCardItem>(subscribedJobCardItems);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Same pattern as AddNoteAsync: an item whose Oid is already listed causes no change and
        /// no server call; otherwise the full list is cached before the create.
        /// </summary>
        public async Task AddJobCardItemAsync(JobCardItem jobCardItem)
        {
            if (LocalRepository.JobCardItemsFull.FirstOrDefault(i => i.Oid == jobCardItem.Oid) == null)
            {
                LocalRepository.JobCardItemsFull.Add(jobCardItem);
                await BlobCache.LocalMachine.Invalidate("jobCardItems");
                await BlobCache.LocalMachine.InsertObject("jobCardItems", LocalRepository.JobCardItemsFull);
                await CreateObjectAsync<JobCardItem>(jobCardItem);
            }
        }

        /// <summary>
        /// Remove matches with Equals rather than by Oid as UpdateNoteAsync does. The list is then
        /// written to the cache before the server update runs.
        /// </summary>
        public async Task UpdateJobCardItemAsync(JobCardItem jobCardItem)
        {
            LocalRepository.JobCardItemsFull.Remove(jobCardItem);
            LocalRepository.JobCardItemsFull.Add(jobCardItem);
            await BlobCache.LocalMachine.Invalidate("jobCardItems");
            await BlobCache.LocalMachine.InsertObject("jobCardItems", LocalRepository.JobCardItemsFull);
            await UpdateObjectAsync<JobCardItem>(jobCardItem);
        }

        #endregion JobCardItems

        #region ChildItems
        public async Task<IEnumerable<ChildItem>> GetRemoteChildItemsAsync()
        {
            return await GetRemoteObjectsAsync<ChildItem>();
        }

        /// <summary>
        /// Keyed "childItems" and stored in ChildItemListFull; synchronous errors are reported and
        /// not rethrown.
        /// </summary>
        public void PopulateChildItems()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("childItems", GetRemoteChildItemsAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedChildItems => {
                    if (subscribedChildItems == null)
                    {
                        cache.Invalidate("childItems");
                        return;
                    }
                    LocalRepository.ChildItemListFull = new ObservableCollection<ChildItem>(subscribedChildItems);
                }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion ChildItems

        #region JobCardImages
        public async Task<IEnumerable<JobCardImage>> GetRemoteJobCardImagesAsync()
        {
            // Requests "/JobCardImages/mine?userGuid=" plus the current user's Oid;
            // App.CurrentUser must be set first.
            return await GetRemoteObjectsAsync<JobCardImage>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        [Obsolete]
        public async Task<IEnumerable<JobCardImage>> GetJobCardImageAsync(Guid jobCardOid)
        {
            return await GetRemoteObjectsAsync<JobCardImage>(string.Format("?$filter=JobCard eq {0}", jobCardOid));
        }

        /// <summary>
        /// The duplicate check looks only in JobCardImages, but the image is added to both
        /// JobCardImages and JobCardImagesFull. No cache entry is rewritten, unlike notes and
        /// items.
        /// </summary>
        public async Task AddJobCardImageAsync(JobCardImage jobCardImage)
        {
            if (LocalRepository.JobCardImages.Where(i => i.Oid == jobCardImage.Oid).FirstOrDefault() == null)
            {
                LocalRepository.JobCardImages.Add(jobCardImage);
                LocalRepository.JobCardImagesFull.Add(jobCardImage);
                await CreateObjectAsync<JobCardImage>(jobCardImage);
            }
        }

        /// <summary>
        /// Only JobCardImages is changed here, and nothing is written to the cache before the
        /// update is sent or queued.
        /// </summary>
        public async Task UpdateJobCardImageAsync(JobCardImage jobCardImage)
        {
            LocalRepository.JobCardImages.Remove(jobCardImage);
            LocalRepository.JobCardImages.Add(jobCardImage);
            await UpdateObjectAsync<JobCardImage>(jobCardImage);
        }

        #endregion JobCardImages

        #region JobCardSignatures
        public async Task<IEnumerable<JobCardSignature>> GetJobCardSignatureAsync(Guid jobCardOid)
        {
            // Same filter form as GetJobCardItemsAsync, against "/JobCardSignatures".
            return await GetRemoteObjectsAsync<JobCardSignature>(string.Format("?$filter=JobCard eq {0}", jobCardOid));
        }

        public async Task AddJobCardSignatureAsync(Guid oid, JobCardSignature jobCardSignature)
        {
            // Goes through CreateObjectAsync, so offline the signature is queued using its Oid
            // check.
            await CreateObjectAsync<JobCardSignature>(jobCardSignature);
        }

        public async Task UpdateJobCardSignatureAsync(JobCardSignature jobCardSignature)
        {
            await UpdateObjectAsync<JobCardSignature>(jobCardSignature);
        }

        /// <summary>
        /// Checks connectivity before calling DeleteObjectAsync, which checks it again. Offline the
        /// call does nothing, and no queued delete is recorded.
        /// </summary>
        public async Task DeleteJobCardSignatureAsync(JobCardSignature jobCardSignature)
        {
            try
            {
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    await DeleteObjectAsync<JobCardSignature>(jobCardSignature);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }

        }

        #endregion JobCardSignatures

        #region JobCardEquipment
        public async Task<IEnumerable<JobCardEquipment>> GetRemoteJobCardEquipmentAsync()
        {
            // Requests "/JobCardEquipment/mine?userGuid=" plus the current user's Oid; the route
            // segment has no plural "s".
            return await GetRemoteObjectsAsync<JobCardEquipment>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        /// <summary>
        /// Same add-if-new pattern as AddNoteAsync, writing JobCardEquipmentFull to the
        /// "jobCardEquipment" key before the create.
        /// </summary>
        public async Task CreateJobCardEquipmentAsync(JobCardEquipment jobCardEquipment)
        {
            if (LocalRepository.JobCardEquipmentFull.FirstOrDefault(i => i.Oid == jobCardEquipment.Oid) == null)
            {
                LocalRepository.JobCardEquipmentFull.Add(jobCardEquipment);
                await BlobCache.LocalMachine.Invalidate("jobCardEquipment");
                await BlobCache.LocalMachine.InsertObject("jobCardEquipment", LocalRepository.JobCardEquipmentFull);
                await CreateObjectAsync<JobCardEquipment>(jobCardEquipment);
            }
        }

        /// <summary>
        /// Remove matches with Equals; the list and cache are rewritten before the server update is
        /// sent or queued.
        /// </summary>
        public async Task UpdateJobCardEquipmentAsync(JobCardEquipment jobCardEquipment)
        {
            LocalRepository.JobCardEquipmentFull.Remove(jobCardEquipment);
            LocalRepository.JobCardEquipmentFull.Add(jobCardEquipment);
            await BlobCache.LocalMachine.Invalidate("jobCardEquipment");
            await BlobCache.LocalMachine.InsertObject("jobCardEquipment", LocalRepository.JobCardEquipmentFull);
            await UpdateObjectAsync<JobCardEquipment>(jobCardEquipment);
        }

        /// <summary>
        /// Started from GetRemoteJobCardsAsync, so it reruns on each job card fetch.
        /// </summary>
        public void PopulateJobCardEquipment()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobCardEquipment", GetRemoteJobCardEquipmentAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardEquipment =>
                    {
                        if (subscribedJobCardEquipment == null)
                        {
                            cache.Invalidate("jobCardEquipment");
                            return;
                        }
                        LocalRepository.JobCardEquipmentFull = new ObservableCollection<JobCardEquipment>(subscribedJobCardEquipment);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Also started from GetRemoteJobCardsAsync; it fills JobCardImagesFull, which
        /// AddJobCardImageAsync appends to as well.
        /// </summary>
        public void PopulateJobCardImages()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobCardImages", GetRemoteJobCardImagesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardImages =>
                    {
                        if (subscribedJobCardImages == null)
                        {
                            cache.Invalidate("jobCardImages");
                            return;
                        }
                        LocalRepository.JobCardImagesFull = new ObservableCollection<JobCardImage>(subscribedJobCardImages);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        #endregion JobCardEquipment
        #region Equipment
        public async Task<IEnumerable<Equipment>> GetRemoteEquipmentAsync()
        {
            return await GetRemoteObjectsAsync<Equipment>();
        }

        /// <summary>
        /// Checks EquipmentList by Oid and, if new, caches the whole list under "equipment" before
        /// creating it remotely or queueing it.
        /// </summary>
        public async Task CreateEquipmentAsync(Equipment equipment)
        {
            if (LocalRepository.EquipmentList.FirstOrDefault(i => i.Oid == equipment.Oid) == null)
            {
                LocalRepository.EquipmentList.Add(equipment);
                await BlobCache.LocalMachine.Invalidate("equipment");
                await BlobCache.LocalMachine.InsertObject("equipment", LocalRepository.EquipmentList);
                await CreateObjectAsync<Equipment>(equipment);
            }
        }

        /// <summary>
        /// Remove matches with Equals; the list is cached again before the update is sent or
        /// queued.
        /// </summary>
        public async Task UpdateEquipmentAsync(Equipment equipment)
        {
            LocalRepository.EquipmentList.Remove(equipment);
            LocalRepository.EquipmentList.Add(equipment);
            await BlobCache.LocalMachine.Invalidate("equipment");
            await BlobCache.LocalMachine.InsertObject("equipment", LocalRepository.EquipmentList);
            await UpdateObjectAsync<Equipment>(equipment);
        }

        /// <summary>
        /// Private, so it is only started from PopulateLists; errors are reported and not rethrown.
        /// </summary>
        private void PopulateEquipmentList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("equipment", GetRemoteEquipmentAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedEquipment =>
                    {
                        if (subscribedEquipment == null)
                        {
                            cache.Invalidate("equipment");
                            return;
                        }
                        LocalRepository.EquipmentList = new ObservableCollection<Equipment>(subscribedEquipment);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion Equipment
        #region FaultType
        public async Task<IEnumerable<FaultType>> GetRemoteFaultTypesAsync()
        {
            return await GetRemoteObjectsAsync<FaultType>();
        }

        /// <summary>
        /// Keyed "faultTypes"; the route segment used is "FaultType" without a plural.
        /// </summary>
        private void PopulateFaultTypeList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("faultTypes", GetRemoteFaultTypesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedFaultTypes =>
                    {
                        if (subscribedFaultTypes == null)
                        {
                            cache.Invalidate("faultTypes");
                            return;
                        }
                        LocalRepository.FaultTypeList = new ObservableCollection<FaultType>(subscribedFaultTypes);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion FaultType
        #region Status
        public async Task<IEnumerable<Status>> GetRemoteStatusesAsync()
        {
            return await GetRemoteObjectsAsync<Status>();
        }

        public void PopulateStatusList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("statuses", GetRemoteStatusesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedStatuses =>
                    {
                        if (subscribedStatuses == null)
                        {
                            cache.Invalidate("statuses");
                            return;
                        }
                        LocalRepository.StatusList = new ObservableCollection<Status>(subscribedStatuses);
                        // Descriptions are taken in StatusList order, skipping empty ones, so
                        // indexes may not line up with StatusList when any are skipped.
                        LocalRepository.StatusDescriptionList = new ObservableCollection<string>(LocalRepository.StatusList.Where(i => i.StatusDescription != string.Empty).Select(l => l.StatusDescription).ToList());
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        #endregion Status

        #region Team
        public async Task<IEnumerable<Team>> GetRemoteTeamsAsync()
        {
            return await GetRemoteObjectsAsync<Team>();
        }

        public async Task<IEnumerable<Employee>> GetRemoteEmployeesAsync()
        {
            return await GetRemoteObjectsAsync<Employee>();
        }

        public async Task<IEnumerable<TeamEmployee>> GetRemoteTeamEmployeesAsync()
        {
            // Requests "/TeamEmployees/mine?userGuid=" plus the current user's Oid.
            return await GetRemoteObjectsAsync<TeamEmployee>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public async Task CreateTeamEmployeeAsync(TeamEmployee teamEmployee)
        {
            await CreateObjectAsync<TeamEmployee>(teamEmployee);
        }

        public async Task DeleteTeamEmployeeAsync(TeamEmployee teamEmployee)
        {
            // Offline, DeleteObjectAsync returns "Success" without deleting anything, locally or
            // remotely.
            await DeleteObjectAsync<TeamEmployee>(teamEmployee);
        }

        public void PopulateTeamList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("teams", GetRemoteTeamsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedTeams =>
                    {
                        if (subscribedTeams == null)
                        {
                            cache.Invalidate("teams");
                            return;
                        }
                        LocalRepository.TeamList = new ObservableCollection<Team>(subscribedTeams);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public void PopulateEmployeeList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("employees", GetRemoteEmployeesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedEmployees =>
                    {
                        if (subscribedEmployees == null)
                        {
                            cache.Invalidate("employees");
                            return;
                        }
                        LocalRepository.EmployeeList = new ObservableCollection<Employee>(subscribedEmployees);
                    }, ex => { });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Both synchronous and fetch errors are silently dropped here: the catch neither reports
        /// nor rethrows.
        /// </summary>
        public void PopulateJobCardTeamEmployeeList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("teamEmployees", GetRemoteTeamEmployeesAsync,
                   offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedTeamEmployees =>
                   {
                       if (subscribedTeamEmployees == null)
                       {
                           cache.Invalidate("teamEmployees");
                           return;
                       }
                       LocalRepository.JobCardTeamEmployeeList = new ObservableCollection<TeamEmployee>(subscribedTeamEmployees);
                   }, ex => { });

            }
            catch (Exception)
            {
            }
        }

        #endregion Team
        #region Job type
        public async Task<IEnumerable<JobType>> GetRemoteJobTypesAsync()
        {
            return await GetRemoteObjectsAsync<JobType>();
        }

        public void PopulateJobTypeList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobTypes", GetRemoteJobTypesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobTypes =>
                    {
                        if(subscribedJobTypes == null )
                        {
                            cache.Invalidate("jobTypes");
                            return;
                        }
                        LocalRepository.JobTypeList = new ObservableCollection<JobType>(subscribedJobTypes);
                        // JobTypeDescriptionList holds each non-empty Type in JobTypeList order.
                        LocalRepository.JobTypeDescriptionList = new ObservableCollection<string>(LocalRepository.JobTypeList.Where(l => l.Type != string.Empty).Select(l => l.Type).ToList());
                    }, ex => { });
            }
            catch (Exception)
            {
            }
        }
        #endregion Job type
        #region Settings
        /// <summary>
        /// Errors are dropped silently. The API returns settings as a list, and only its first
        /// entry is kept.
        /// </summary>
        public void PopulateSettings()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("settingsObject", GetRemoteSettingsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedSettings =>
                    {
                        if (subscribedSettings == null)
                        {
                            cache.Invalidate("settingsObject");
                            return;
                        }
                        // A list of one settings record sets App.Settings to that record; an empty
                        // list sets it to null.
                        App.Settings = new ObservableCollection<Settings>(subscribedSettings).FirstOrDefault();
                    }, ex => { });
            }
            catch (Exception)
            {
            }
        }

        public async Task<IEnumerable<Settings>> GetRemoteSettingsAsync()
        {
            return await GetRemoteObjectsAsync<Settings>();
        }
        #endregion Settings

        #region JobCardTimeLog

        public async Task<IEnumerable<JobCardTimeLog>> GetRemoteJobCardTimeLogsAsync()
        {
            return await GetRemoteObjectsAsync<JobCardTimeLog>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        [Obsolete]
        public async Task<IEnumerable<JobCardTimeLog>> GetJobCardTimeLogsAsync(Guid jobCardOid)
        {
            return await GetRemoteObjectsAsync<JobCardTimeLog>(string.Format("?$filter=JobCard eq {0}", jobCardOid));
        }

        /// <summary>
        /// Applies the time log's Status to the matching cached job card. Both the card and the
        /// status must be found in the in-memory lists. When the status is missing but the card
        /// exists, the card is still saved with its old status, and its colour is recomputed.
        /// </summary>
        public async Task CreateJobCardTimeLogAsync(JobCardTimeLog jobCardTimeLog)
        {
            Status status = LocalRepository.StatusList.Where(s => s.Oid == jobCardTimeLog.Status).FirstOrDefault();
            JobCard jobCard = LocalRepository.JobCardList.Where(j => j.Oid == jobCardTimeLog.JobCard).FirstOrDefault();
            if (jobCard != null && status != null)
            {
                jobCard.Status = jobCardTimeLog.Status;
                jobCard.StatusDescription = status.StatusDescription;
                // Local device time, recorded only on creates; UpdateJobCardTimeLogAsync leaves
                // this field unchanged.
                jobCard.DateTimeStatusUpdated = DateTime.Now;
            }

            // The time log is saved before the job card, so a job card save that fails does not
            // prevent the log from being recorded. A job card that is not in the cached list is
            // not saved.
            await CreateObjectAsync<JobCardTimeLog>(jobCardTimeLog);
            if (jobCard != null)
                await UpdateJobCardAsync(jobCard);
        }

        /// <summary>
        /// Uses EndStatus instead of Status, so closing a log moves the job card to the log's end
        /// status, with the same lookup rules as the create.
        /// </summary>
        public async Task UpdateJobCardTimeLogAsync(JobCardTimeLog jobCardTimeLog)
        {
            Status status = LocalRepository.StatusList.Where(s => s.Oid == jobCardTimeLog.EndStatus).FirstOrDefault();
            JobCard jobCard = LocalRepository.JobCardList.Where(j => j.Oid == jobCardTimeLog.JobCard).FirstOrDefault();
            if (jobCard != null && status != null)
            {
                jobCard.Status = jobCardTimeLog.EndStatus;
                jobCard.StatusDescription = status.StatusDescription;
            }

            await UpdateObjectAsync<JobCardTimeLog>(jobCardTimeLog);
            if (jobCard != null)
                await UpdateJobCardAsync(jobCard);
        }

        /// <summary>
        /// A null fetch only skips the update and leaves the "jobCardTimeLogs" cache entry in
        /// place, unlike most lists. Synchronous errors are rethrown with their message only and
        /// are not reported.
        /// </summary>
        private void PopulateJobCardTimeLogs()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("jobCardTimeLogs", GetRemoteJobCardTimeLogsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardTimeLogs => {
                        if (subscribedJobCardTimeLogs == null)
                            return;
                        LocalRepository.JobCardTimeLogsFull = new ObservableCollection<JobCardTimeLog>(subscribedJobCardTimeLogs);
                    }, ex => { });
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        #endregion JobCardTimeLog

        #region JobCardChecklists
        public async Task<IEnumerable<JobCardChecklist>> GetRemoteJobCardChecklistsAsync()
        {
            return await GetRemoteObjectsAsync<JobCardChecklist>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public async Task<IEnumerable<JobCardChecklist>> GetRemoteJobCardChecklistsByJobCardAsync(Guid id)
        {
            // Path form "/JobCardChecklists/jobcard/" plus the id.
            return await GetRemoteObjectsAsync<JobCardChecklist>($"/jobcard/{id}");
        }

        public async Task CreateJobCardChecklistAsync(JobCardChecklist jobCardChecklist)
        {
            await CreateObjectAsync<JobCardChecklist>(jobCardChecklist);
        }

        public async Task UpdateJobCardChecklistAsync(JobCardChecklist jobCardChecklist)
        {
            await UpdateObjectAsync<JobCardChecklist>(jobCardChecklist);
        }

        /// <summary>
        /// Has no try block, and a null fetch leaves the cached entry in place.
        /// </summary>
        public void PopulateJobCardChecklists()
        {
            var cache = BlobCache.LocalMachine;

            cache.GetAndFetchLatest("jobCardChecklists", GetRemoteJobCardChecklistsAsync,
                offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedJobCardChecklists => {
                    if (subscribedJobCardChecklists == null)
                        return;
                    LocalRepository.JobCardChecklistsFull = new ObservableCollection<JobCardChecklist>(subscribedJobCardChecklists);
                }, ex => { });
        }
        #endregion JobCardChecklists

        #region JobCardChecklistItems

        public async Task<IEnumerable<JobCardChecklistItem>> GetRemoteJobCardChecklistItemsAsync()
        {
            return await GetRemoteObjectsAsync<JobCardChecklistItem>("/mine?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public async Task<IEnumerable<JobCardChecklistItem>> GetJobCardChecklistItemsAsync(Guid jobCardOid)
        {
            // OData filter on "/JobCardChecklistItems", as in GetJobCardItemsAsync.
            return await GetRemoteObjectsAsync<JobCardChecklistItem>(string.Format("?$filter=JobCard eq {0}", jobCardOid));
        }

        public async Task CreateJobCardChecklistItemAsync(JobCardChecklistItem jobCardChecklistItem)
        {
            await CreateObjectAsync<JobCardChecklistItem>(jobCardChecklistItem);
        }

        /// <summary>
        /// Always posts directly through CreateRemoteObjectAsync, so offline there is no queued
        /// copy, unlike CreateJobCardChecklistItemAsync.
        /// </summary>
        public async Task AddJobCardChecklistItemAsync(JobCardChecklistItem jobCardChecklistItem)
        {
            await CreateRemoteObjectAsync("/JobCardChecklistItems", jobCardChecklistItem);
        }

        public async Task UpdateJobCardChecklistItemAsync(JobCardChecklistItem jobCardChecklistItem)
        {
            await UpdateObjectAsync<JobCardChecklistItem>(jobCardChecklistItem);
        }

        #endregion JobCardChecklistItems

        #region InventoryLocations
        public async Task<IEnumerable<InventoryLocation>> GetRemoteInventoryLocationsAsync()
        {
            return await GetRemoteObjectsAsync<InventoryLocation>();
        }

        public void PopulateInventoryLocationList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("inventoryLocations", GetRemoteInventoryLocationsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedInventoryLocations =>
                    {
                        if (subscribedInventoryLocations == null)
                        {
                            cache.Invalidate("inventoryLocations");
                            return;
                        }
                        LocalRepository.InventoryLocationList = new ObservableCollection<InventoryLocation>(subscribedInventoryLocations);
                        // Every Location value is taken, including empty ones, in the same order
                        // as InventoryLocationList.
                        LocalRepository.InventoryLocationDescriptionList = new ObservableCollection<string>(LocalRepository.InventoryLocationList.Select(l => l.Location).ToList());
                    }, ex => { });
            }
            catch (Exception)
            {
                // Rethrows without reporting, so the failure is reported once, by PopulateLists.
                throw;
            }
        }
        #endregion InventoryLocations


        public async Task<IEnumerable<QuantityOnHand>> GetRemoteQuantityOnHandAsync()
        {
            // Filters by the current user's assigned inventory location, for example
            // "/QuantityOnHand/mine?inventoryLocation=" plus that value's ToString().
            return await GetRemoteObjectsAsync<QuantityOnHand>("/mine?inventoryLocation=" + App.CurrentUser.AssignedInventoryLocation.ToString());
        }

        /// <summary>
        /// Has no try block; a null fetch keeps the existing list and its cache entry.
        /// </summary>
        public void PopulateQuantityOnHand()
        {
            var cache = BlobCache.LocalMachine;

            cache.GetAndFetchLatest("quantitiesOnHand", GetRemoteQuantityOnHandAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedQuantitiesOnHand => {
                if (subscribedQuantitiesOnHand == null)
                    return;
                LocalRepository.QuantityOnHandList = new ObservableCollection<QuantityOnHand>(subscribedQuantitiesOnHand);
            }, ex => { });
        }

        #region StockTake

        public async Task<IEnumerable<StockTake>> GetRemoteStockTakesAsync()
        {
            // Requests "/StockTakes/open?userGuid=" plus the current user's Oid.
            return await GetRemoteObjectsAsync<StockTake>("/open?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public void PopulateStockTakeList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                // Keyed "stockTakes"; the handler sorts the list by DateTimeCaptured, newest
                // first.
                cache.GetAndFetchLatest("stockTakes", GetRemoteStockTakesAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedStockTakes =>
                    {
                        if (subscribedStockTakes == null)
                        {
                            cache.Invalidate("stockTakes");
                            return;
                        }

                        //Order By Dat etTime Descending
                        LocalRepository.StockTakeList = new ObservableCollection<StockTake>(new ObservableCollection<StockTake>(subscribedStockTakes).OrderByDescending(j => j.DateTimeCaptured));
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task CreateStockTakeAsync(StockTake stockTake)
        {
            await CreateObjectAsync<StockTake>(stockTake);
        }

        public async Task UpdateStockTakeAsync(StockTake stockTake)
        {
            await UpdateObjectAsync<StockTake>(stockTake);
        }

        public async Task<IEnumerable<StockTakeItem>> GetRemoteStockTakeItemsAsync()
        {
            // Items are fetched with the same "/open" user filter as stock takes, but under their
            // own route, "/StockTakeItems".
            return await GetRemoteObjectsAsync<StockTakeItem>("/open?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public void PopulateStockTakeItemList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("stockTakeItems", GetRemoteStockTakeItemsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedStockTakeItems =>
                    {
                        if (subscribedStockTakeItems == null)
                        {
                            cache.Invalidate("stockTakeItems");
                            return;
                        }

                        // Stored in server order, with no sorting applied.
                        LocalRepository.StockTakeItemList = new ObservableCollection<StockTakeItem>(new ObservableCollection<StockTakeItem>(subscribedStockTakeItems));
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task CreateStockTakeItemAsync(StockTakeItem stockTakeItem)
        {
            await CreateObjectAsync<StockTakeItem>(stockTakeItem);
        }

        public async Task UpdateStockTakeItemAsync(StockTakeItem stockTakeItem)
        {
            await UpdateObjectAsync<StockTakeItem>(stockTakeItem);
        }

        #endregion


        #region MassInventoryMovements
        public async Task<IEnumerable<MassInventoryMovement>> GetRemoteMassInventoryMovementsAsync()
        {
            return await GetRemoteObjectsAsync<MassInventoryMovement>("/open?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public void PopulateMassInventoryMovementList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                // Keyed "massInventoryMovements"; synchronous errors are reported and rethrown.
                cache.GetAndFetchLatest("massInventoryMovements", GetRemoteMassInventoryMovementsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedMassInventoryMovements =>
                    {
                        if (subscribedMassInventoryMovements == null)
                        {
                            cache.Invalidate("massInventoryMovements");
                            return;
                        }

                        // Sorted by DateOfIssue, newest first.
                        LocalRepository.MassInventoryMovementList = new ObservableCollection<MassInventoryMovement>(new ObservableCollection<MassInventoryMovement>(subscribedMassInventoryMovements).OrderByDescending(j => j.DateOfIssue));
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task CreateMassInventoryMovementAsync(MassInventoryMovement massInventoryMovement)
        {
            await CreateObjectAsync<MassInventoryMovement>(massInventoryMovement);
        }

        public async Task UpdateMassInventoryMovementAsync(MassInventoryMovement massInventoryMovement)
        {
            await UpdateObjectAsync<MassInventoryMovement>(massInventoryMovement);
        }

        public async Task<IEnumerable<MassInventoryMovementItem>> GetRemoteMassInventoryMovementItemsAsync()
        {
            return await GetRemoteObjectsAsync<MassInventoryMovementItem>("/open?userGuid=" + App.CurrentUser.Oid.ToString());
        }

        public void PopulateMassInventoryMovementItemList()
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest("massInventoryMovementItems", GetRemoteMassInventoryMovementItemsAsync,
                    offset => DateTimeOffset.Now - offset > TimeSpan.Zero).Subscribe(subscribedMassInventoryMovementItems =>
                    {
                        if (subscribedMassInventoryMovementItems == null)
                        {
                            cache.Invalidate("massInventoryMovementItems");
                            return;
                        }

                        // Stored in server order, like stock take items.
                        LocalRepository.MassInventoryMovementItemList = new ObservableCollection<MassInventoryMovementItem>(new ObservableCollection<MassInventoryMovementItem>(subscribedMassInventoryMovementItems));
                    }, ex => { });

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
        }

        public async Task CreateMassInventoryMovementItemAsync(MassInventoryMovementItem massInventoryMovementItem)
        {
            await CreateObjectAsync<MassInventoryMovementItem>(massInventoryMovementItem);
        }

        public async Task UpdateMassInventoryMovementItemAsync(MassInventoryMovementItem massInventoryMovementItem)
        {
            await UpdateObjectAsync<MassInventoryMovementItem>(massInventoryMovementItem);
        }
        #endregion MassInventoryMovements

        /// <summary>
        /// Looks up the card's Status in StatusList and returns that status's Color, or 0 when the
        /// list is null, the status is not found, or its Color is null. A card whose status has
        /// Color 255 gets 255.
        /// </summary>
        private int GetStatusColor(JobCard jobCard)
        {
            try
            {
                if (LocalRepository.StatusList != null)
                {
                    var color = (LocalRepository.StatusList.Where(s => s.Oid == jobCard.Status).Select(s => s.Color).FirstOrDefault());
                    // FirstOrDefault yields null when nothing matches, and GetValueOrDefault turns
                    // that into 0.
                    return color.GetValueOrDefault();
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return 0;
            }
        }

        void alert()
        {
            // Posts the same "Alert" message as CachedAuthenticate, but on the calling thread,
            // without Device.BeginInvokeOnMainThread.
            MessagingCenter.Send(this, "Alert", "Your device is not connected. Please make sure it has a connection and is not in flight mode");
        }

    }
}
