/*
 * Builds the side menu and routes each selection, either toggling the app's online mode or passing
 * the item's numeric id to the main page for navigation. The online flag lives in LocalRepository,
 * where other code can read it. Each toggle rebuilds the menu so the toggle entry's title matches
 * the new state. Going online requires network connectivity and a successful API status check, and
 * afterwards it records whether cached data exists, warning the user when it does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using TorsaTo.Views;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.Helpers;
using Xamarin.Essentials;
using Plugin.Connectivity;

namespace TorsaTo.Views
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Looked up on every access rather than stored, so it always reflects the application's
        /// current main page.
        /// </summary>
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        List<HomeMenuItem> menuItems;
        string connectionToggleTitle;

        public MenuPage()
        {
            InitializeComponent();

            // The list is filled before the selection handler is attached.
            InitialiseMenu();
            ListViewMenu.ItemSelected += ListViewMenu_ItemSelected;
        }

        /// <summary>
        /// Setting this writes the shared LocalRepository flag and raises a change notification for
        /// bindings on this page.
        /// </summary>
        public bool IsOnline
        {
            get => LocalRepository.IsOnline;
            set
            {
                LocalRepository.IsOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }
        public void InitialiseMenu()
        {
            // The title offers the opposite of the current state, so being online shows "Go
            // Offline".
            connectionToggleTitle = IsOnline ? "Go Offline" : "Go Online";
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.Clients, Title="Clients" },
                new HomeMenuItem {Id = MenuItemType.JobCards, Title="Job Cards" },
                new HomeMenuItem {Id = MenuItemType.Equipment, Title="Equipment" },
                new HomeMenuItem {Id = MenuItemType.StockTake, Title="Stock Take" },
                new HomeMenuItem {Id = MenuItemType.MassInventoryMovement, Title="Inventory Movement" },
                new HomeMenuItem {Id = MenuItemType.Sync, Title="Sync Data" },
                new HomeMenuItem {Id = MenuItemType.GoOnlineOffline, Title=connectionToggleTitle},
                new HomeMenuItem {Id = MenuItemType.Database, Title="Change Company" },
                new HomeMenuItem {Id = MenuItemType.Logout, Title="Logout" }
            };
            
            // Assigning a new list is how the toggle entry's changed title reaches the view.
            ListViewMenu.ItemsSource = menuItems;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void ListViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            var id = (int)((HomeMenuItem)e.SelectedItem).Id;
            // Clearing the selection lets the same entry be tapped again. The null selection this
            // raises is ignored by the check above.
            ListViewMenu.SelectedItem = null;
            if (id == (int)MenuItemType.GoOnlineOffline)
                await GoOnlineOffline();
            else
                await RootPage.NavigateFromMenu(id);

           
        }       

        async Task GoOnlineOffline()
        {
            // Going offline needs no checks and takes effect immediately.
            if (IsOnline) //User wants to go offline
            {
                IsOnline = false;
                InitialiseMenu();
            }
            else //User wants to go online
            {
                if (CrossConnectivity.Current.IsConnected) //Check if App is connected to the network
                {
                    var service = new ZendeRexDataStore();
                    if (await service.GetApiStatus())
                    {
                        IsOnline = true;
                        // The menu is rebuilt before the cache check, so the title has already
                        // changed when the alert appears.
                        InitialiseMenu();

                        if ( await CacheHelper.IsDataCached())
                        {
                            // Online mode stays on even with unsynced data. The user is only
                            // warned and asked to sync.
                            LocalRepository.IsDataCached = true;
                            await Application.Current.MainPage.DisplayAlert("Data needs to be synced",
                            "You have unsynced data. Please sync it before using the app in online mode", "Ok");
                        }
                        else
                        {
                            LocalRepository.IsDataCached = false;
                        }
                    }
                    else
                    {
                        await DisplayAlert("No Connection",
                            "Cannot connect to the ZendeRex API, please try again later", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("No Connection",
                                        "Your device is not online. Please go online and try again", "OK");
                }
            }
        }
    }
}
