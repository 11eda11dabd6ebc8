/*
 * Backs an address edit page: each constructor picks or creates the AddressBase being edited and
 * sets IsNewAddress and Title, and the Street, Suburb and City properties read and write that
 * object directly while raising change notices for bindings.
 */
using TorsaTo.Models;
using System;
using System.Threading.Tasks;

namespace TorsaTo.ViewModels
{
    public class AddressBaseDetailViewModel : BaseViewModel
    {
        public AddressBase AddressBase { get; set; }
        public bool IsNewAddress { get; set; }

        /// <summary>
        /// Passing no address starts a new, empty one. For example, new
        /// AddressBaseDetailViewModel() gives IsNewAddress true and Title "Add". Passing an
        /// existing address edits that same instance, so changes show in the caller's object at
        /// once.
        /// </summary>
        public AddressBaseDetailViewModel(AddressBase addressBase = null)
        {
            IsNewAddress = addressBase == null;
            Title = IsNewAddress ? "Add" : "Edit";
            AddressBase = addressBase ?? new AddressBase();
        }

        public AddressBaseDetailViewModel(Guid Oid)
        {
            if (IsBusy) return;

            IsBusy = true;

            {
                IsBusy = false;

                // An empty Guid marks a new address, which starts as an empty AddressBase.
                if (Oid == Guid.Empty)
                {
                    IsNewAddress = true;
                    AddressBase = new AddressBase();
                }
                else
                {
                    IsNewAddress = false;
                    this.AddressBase = GetAddressBase(Oid).Result;
                }
                Title = IsNewAddress ? "Add Address" : "Edit Address";
            }
        }

        private async Task<AddressBase> GetAddressBase(Guid Oid)
        {
            AddressBase addressBase = null;

            if (addressBase == null)
            {
                addressBase = new AddressBase();
                IsNewAddress = true;
            }

            return addressBase;
        }

        /// <summary>
        /// The three wrappers need AddressBase to be non-null, which both constructors ensure
        /// before any binding reads them.
        /// </summary>
        public string Street { get { return AddressBase.Street; } set { AddressBase.Street = value; OnPropertyChanged("Street"); } }
        public string Suburb { get { return AddressBase.Suburb; } set { AddressBase.Suburb = value; OnPropertyChanged("Suburb"); } }
        public string City { get { return AddressBase.City; } set { AddressBase.City = value; OnPropertyChanged("City"); } }
    }
}
