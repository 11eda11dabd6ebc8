/*
 * Backs a client edit page over a Client: the constructor either wraps the given client or creates
 * and stamps a new one, and most properties pass straight through to that Client, raising a change
 * notice on each write.
 */
using System;
using TorsaTo.Models;
using System.ComponentModel.DataAnnotations;

namespace TorsaTo.ViewModels
{
    public class ClientDetailViewModel : BaseViewModel
    {
        public Client Client { get; set; }
        public bool IsNewClient { get; set; }

        public ClientDetailViewModel(Client client = null)
        {
            IsNewClient = client == null;
            Title = IsNewClient ? "Add client" : "Edit client";
            // A new client gets a fresh Oid, the local creation time and the current user's Oid as
            // creator, so App.CurrentUser must be set before a new client is opened.
            if (client == null)
            {
                Client = client ?? new Client();
                Client.Oid = Guid.NewGuid();
                Client.DateCreated = DateTime.Now;
                Client.CreatedBy = App.CurrentUser.Oid;
            }
            else
            {
                Client = client;
            }
        }

        /// <summary>
        /// The Required attributes only declare rules for a validator from
        /// System.ComponentModel.DataAnnotations, and nothing in this class runs one.
        /// </summary>
        [Required(ErrorMessage = "first name is required")]
        public string FirstName { get { return Client.FirstName; } set { Client.FirstName = value; OnPropertyChanged("FirstName"); } }
        [Required(ErrorMessage = "last name is required")]
        public string LastName { get { return Client.LastName; } set { Client.LastName = value; OnPropertyChanged("LastName"); } }
        public string Company { get { return Client.Company; } set { Client.Company = value; OnPropertyChanged("Company"); } }
        public string Phone { get { return Client.Phone; } set { Client.Phone = value; OnPropertyChanged("Phone"); } }
        public string Cell { get { return Client.Cell; } set { Client.Cell = value; OnPropertyChanged("Cell"); } }
        [Required(ErrorMessage = "email is required")]
        public string Email { get { return Client.Email; } set { Client.Email = value; OnPropertyChanged("Email"); } }
        public string LocationName { get { return Client.LocationName; } set { Client.LocationName = value; OnPropertyChanged("LocationName"); } }
        public string Street { get { return Client.Street; } set { Client.Street = value; OnPropertyChanged("Street"); } }
        public string Suburb { get { return Client.Suburb; } set { Client.Suburb = value; OnPropertyChanged("Suburb"); } }
        public string City { get { return Client.City; } set { Client.City = value; OnPropertyChanged("City"); } }
        public string Province { get { return Client.Province; } set { Client.Province = value; OnPropertyChanged("Province"); } }
        public string PostalCode { get { return Client.PostalCode; } set { Client.PostalCode = value; OnPropertyChanged("PostalCode"); } }
        public Guid? CreatedBy { get { return Client.CreatedBy; } set { Client.CreatedBy = value; OnPropertyChanged("CreatedBy"); } }        
        /// <summary>
        /// Notes, Source and Status are plain properties kept on the view model only: they are not
        /// copied to or from Client and raise no change notice.
        /// </summary>
        public string Notes { get; set; }
        public Guid? Source { get; set; }
        public int? Status { get; set; }
        public string ExternalAccountsCode { get { return Client.ExternalAccountsCode; } set { Client.ExternalAccountsCode = value; OnPropertyChanged("ExternalAccountsCode"); } }

        /// <summary>
        /// ProfileNumber, DiscountCategory and ExternalIdentifier likewise live only on the view
        /// model, starting as null on every new instance.
        /// </summary>
        public string ProfileNumber { get; set; }
        public Guid? DiscountCategory { get; set; }
        public int? ExternalIdentifier { get; set; }
    }
}
