using AutoMapper;

using Microsoft.AppCenter.Crashes;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views {
    /// <summary>
    /// Main page view displaying navigation menu and handling page navigation.
    /// </summary>
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        private readonly IMapper _mapper;
        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        /// <param name="mapper">The AutoMapper instance.</param>
        public MainPage(IMapper mapper)
        {
            InitializeComponent();
            this._mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            // In landscape the menu sits beside the detail. In portrait it slides over it.
            MasterBehavior = MasterBehavior.SplitOnLandscape;
        }

        /// <summary>
        /// Called when the page is about to appear on the screen.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Navigates to the page corresponding to the selected menu item.
        /// </summary>
        /// <param name="id">The ID of the selected menu item.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task NavigateFromMenu(int id)
        {
            // Each screen is built on first selection and cached by menu id, so returning to it
            // keeps its state. An id with no case adds nothing, and the lookup below then throws
            // and goes to crash reporting.
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)Models.MenuItemType.JobCards:
                        MenuPages.Add(id, new NavigationPage(new JobCardListPage()));
                        break;
                    case (int)Models.MenuItemType.Clients:
                        MenuPages.Add(id, new NavigationPage(new ClientsPage()));
                        break;
                    case (int)Models.MenuItemType.Equipment:
                        MenuPages.Add(id, new NavigationPage(new EquipmentPage()));
                        break;
                    case (int)Models.MenuItemType.StockTake:
                        MenuPages.Add(id, new NavigationPage(new StockTakeListPage()));
                        break;
                    case (int)Models.MenuItemType.MassInventoryMovement:
                        MenuPages.Add(id, new NavigationPage(new MassInventoryMovementListPage()));
                        break;
                    case (int)Models.MenuItemType.Database:
                        MenuPages.Add(id, new NavigationPage(new ChangeDatabasePage(_mapper)));
                        break;
                    case (int)Models.MenuItemType.Sync:
                        MenuPages.Add(id, new NavigationPage(new SyncDataPage()));
                        break;
                    // Sign-out returns before anything is cached, so it runs on every selection.
                    case (int)Models.MenuItemType.Logout:
                        App.Logout();
                        return;
                }
            }

            try
            {
                var newPage = MenuPages[id];
                // The Detail from the XAML is not in the cache, so the first job card selection
                // still swaps in a new list page.
                if (newPage != null && Detail != newPage)
                {
                    Detail = newPage;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(100);
                    }

                    // The menu closes only when the page changes. Picking the screen already shown
                    // leaves it open.
                    IsPresented = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
