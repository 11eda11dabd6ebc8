/*
 * Keeps the list of clients shown by the client pages in step with the local Akavache cache and
 * ZendeRexDataStore. The constructor subscribes to "SaveClient" and "UpdateClient" messages sent
 * by ClientTabbedDetailPage. Each handler changes the in-memory list, writes the whole list back
 * under the cache key "clients", passes the single client to the store and then reloads. Loading
 * runs through ExecuteLoadClientsCommand, which guards with IsBusy and calls GetClientsAsync,
 * whose subscription replaces Clients each time a list arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using TorsaTo.Models;
using TorsaTo.Views;
using Akavache;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class ClientsViewModel : BaseViewModel
    {
        private ObservableCollection<Client> clients;

        /// <summary>
        /// Notifies only when a different collection is assigned. GetClientsAsync always assigns a
        /// new one, so bound views rebind to it rather than getting per-item change events.
        /// </summary>
        public ObservableCollection<Client> Clients
        {
            get => clients;
            set
            {
                if (clients != value)
                {
                    clients = value;
                    OnPropertyChanged(nameof(Clients));
                }
            }
        }

        public Command LoadClientsCommand { get; set; }
        public ClientsViewModel()
        {
            Title = "Clients";
            Clients = new ObservableCollection<Client>();

            LoadClientsCommand = new Command(async () => ExecuteLoadClientsCommand());

            // Both subscriptions are keyed to this instance and accept only messages whose sender
            // is a ClientTabbedDetailPage carrying a Client.
            MessagingCenter.Subscribe<ClientTabbedDetailPage, Client>(this, "SaveClient", async (sender, client) =>
            {
                await CreateClient(client);
            });
            MessagingCenter.Subscribe<ClientTabbedDetailPage, Client>(this, "UpdateClient", async (sender, client) =>
            {
                await UpdateClient(client);
            });
        }

        async Task CreateClient(Client client)
        {
            Clients.Add(client);
            var cache = BlobCache.LocalMachine;
            // The whole list, not just the one client, replaces the cache entry. Because the entry
            // is rewritten here, the reload below finds it under ten minutes old and emits this
            // list without asking the server.
            await cache.Invalidate("clients");
            await BlobCache.LocalMachine.InsertObject("clients", Clients);
            await ZendeRexDataStore.CreateClientAsync(client);
            ExecuteLoadClientsCommand();
        }

        async Task UpdateClient(Client client)
        {
            // Remove then Add moves an existing entry to the end of the list. When no equal item
            // is found, Remove does nothing and the client is simply appended.
            Clients.Remove(client);
            Clients.Add(client);
            var cache = BlobCache.LocalMachine;
            await cache.Invalidate("clients");
            await BlobCache.LocalMachine.InsertObject("clients", Clients);
            await ZendeRexDataStore.UpdateClientAsync(client);
            ExecuteLoadClientsCommand();
        }

        void ExecuteLoadClientsCommand()
        {
            if (IsBusy)
            {
                return;
            }

            // GetClientsAsync returns as soon as its subscription is set up, so IsBusy is cleared
            // again straight away rather than when the list arrives.
            IsBusy = true;

            try
            {
                GetClientsAsync();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void GetClientsAsync()
        {
            var cache = BlobCache.LocalMachine;
            // The cached list is emitted first. The server is asked again only when the cache
            // entry is more than ten minutes old, and then the subscriber fires a second time with
            // the fresh list. A fetch that fails (offline, for example) leaves Clients as it is.
            cache.GetAndFetchLatest("clients",
                        ZendeRexDataStore.GetRemoteClientsAsync,
                        offset => DateTimeOffset.Now - offset > new TimeSpan(0, 10, 0)).
                Subscribe((subscribedClients) =>
                {
                    if (subscribedClients == null)
                    {
                        // A null result drops the cache entry so a later load does not reuse it,
                        // and Clients keeps its current contents.
                        cache.Invalidate("clients");
                        return;
                    }
                    Clients = new ObservableCollection<Client>(subscribedClients);
                }, ex => { });
        }
    }
}
