/*
 * Lets the user pick a company database and sign in to it. The constructor lists the databases of
 * App.clientApplications and the picker sets Database. Authenticate sends App.Credentials with
 * that name to ZendeRexDataStore, stores the outcome app-wide through IsAuthenticated, then calls
 * PopulateLists.
 */
using TorsaTo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class ClientApplicationViewModel : BaseViewModel
    {
        private string database;   
        public IList<string> DatabaseList { get; set; }      
        public ClientApplicationViewModel()
        {
            Title = "Change Company";
            DatabaseList = new List<string>();

            // A null App.clientApplications yields an empty list rather than an exception, and the
            // list is built once and not refreshed.
            foreach (ClientApplication clientApp in App.clientApplications ?? new List<ClientApplication>())
            {
                this.DatabaseList.Add(clientApp.Database);
            }
        }
        public async Task<bool> Authenticate()
        {
            try
            {
                IsAuthenticated = await ZendeRexDataStore.Authenticate(App.Credentials, this.Database);

                ZendeRexDataStore.PopulateLists();

                return IsAuthenticated;
            }
            catch (Exception)
            {
                // A refused token, no network or no credentials (after an offline sign-in) count
                // as a failed change, so the page stays for another pick.
                return false;
            }
        }

        public String Database
        {
            set
            {
                database = value;
                OnPropertyChanged("Database");
            }
            get
            {
                return database;
            }
        }

        /// <summary>
        /// Holds no state of its own: it reads and writes App.IsAuthenticated, so the flag is
        /// shared with the rest of the app.
        /// </summary>
        public Boolean IsAuthenticated
        {
            set
            {
                App.IsAuthenticated = value;
                OnPropertyChanged("IsAuthenticated");
            }
            get
            {
                return App.IsAuthenticated;
            }
        }
    }
}
