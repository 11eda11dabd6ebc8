/*
 * Backs a client edit page over a ClientBase: the constructor picks or creates the client, and a
 * MessagingCenter subscription puts an address saved on AddressBaseDetailPage into the client's
 * PostalAddressNavigation.
 */
using System;
using TorsaTo.Models;
using TorsaTo.Views;
using TorsaTo.Services;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class ClientBaseDetailViewModel : BaseViewModel
    {
        public ClientBase ClientBase { get; set; }
        public bool IsNewClient { get; set; }

 
        private String validationErrorsString;
        private Boolean? isValid = false;

        public ClientBaseDetailViewModel(ClientBase clientBase = null)
        {
            IsNewClient = clientBase == null;
            Title = IsNewClient ? "Add client" : "Edit client";
            ClientBase = clientBase ?? new ClientBase();

            // The message must come from an AddressBaseDetailPage under the key "SaveAddress" with
            // an AddressBase payload; other senders or payload types do not reach this handler.
            MessagingCenter.Subscribe<AddressBaseDetailPage, AddressBase>(this, "SaveAddress", (sender, addressBase) =>
            {
                ClientBase.PostalAddressNavigation = addressBase;
            });
        }

        public string FirstName { get { return ClientBase.FirstName; } set { ClientBase.FirstName = value; OnPropertyChanged("FirstName"); } }
        public string LastName { get { return ClientBase.LastName; } set { ClientBase.LastName = value; OnPropertyChanged("LastName"); } }
        public string Company { get { return ClientBase.Company; } set { ClientBase.Company = value; OnPropertyChanged("Company"); } }
        public string Phone { get { return ClientBase.Phone; } set { ClientBase.Phone = value; OnPropertyChanged("Phone"); } }
        public string Cell { get { return ClientBase.Cell; } set { ClientBase.Cell = value; OnPropertyChanged("Cell"); } }
        public string Email { get { return ClientBase.Email; } set { ClientBase.Email = value; OnPropertyChanged("Email"); } }
        /// <summary>
        /// Street goes through PostalAddressNavigation, so it needs that address to be set, for
        /// example by a SaveAddress message, before it is read or written.
        /// </summary>
        public string Street { get { return ClientBase.PostalAddressNavigation.Street; } set { ClientBase.PostalAddressNavigation.Street = value; OnPropertyChanged("Street"); } }
    }
}
