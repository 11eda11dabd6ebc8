/*
 * Backs an add-or-edit screen for one line item on a job card. It wraps a JobCardItem and exposes
 * its fields as properties that write through to the model and raise change notifications. A
 * constructor sets the signature flag from the parent JobCardDetailViewModel and the VAT state
 * from either the item or App.Settings. The user's choices come back as strings: GetSelectedItem
 * copies a stock item's code, description, prices and Oid onto the line, and GetSelectedLocation
 * stores an inventory location's Oid. The item, stock code and location lists are proxies over
 * LocalRepository.
 */
using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class JobCardItemDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for HasSignature; writing it directly skips the change notification.
        /// </summary>
        public bool hasSignature = false;
        /// <summary>
        /// Text form of Vat, either "True" or "False". The constructors set this field directly, so
        /// the VatString setter's write to Vat does not run then.
        /// </summary>
        string vatString;
        public JobCardItem JobCardItem { get; set; }
        public ObservableCollection<Item> ItemList
        {
            get { return LocalRepository.ItemList; }
            set { LocalRepository.ItemList = value; }
        }
        public ObservableCollection<string> StockCodeList
        {
            get { return LocalRepository.StockCodeList; }
            set
            {
                LocalRepository.StockCodeList = value;
            }
        }
        public ObservableCollection<InventoryLocation> InventoryLocationList
        {
            get { return LocalRepository.InventoryLocationList; }
            set
            {
                LocalRepository.InventoryLocationList = value;
            }
        }
        public ObservableCollection<string> InventoryLocationDescriptionList
        {
            get { return LocalRepository.InventoryLocationDescriptionList; }
            set
            {
                LocalRepository.InventoryLocationDescriptionList = value;
            }
        }

        public IEnumerable<JobCardSignature> JobCardSignatureList { get; set; }

        public bool IsNewItem { get; set; }

        public JobCardItemDetailViewModel(JobCardDetailViewModel jobCardDetailViewModel, JobCardItem jobCardItem = null)
        {
            IsNewItem = jobCardItem == null;

            Title = IsNewItem ? "Add item" : "Edit item";

            // The item counts as signed only when the parent has a non-null, non-empty signature
            // collection.
            if (jobCardDetailViewModel.JobCardSignatures != null)
            {
                if (jobCardDetailViewModel.JobCardSignatures.Count != 0)
                {
                    HasSignature = true;
                }
                else
                {
                    HasSignature = false;
                }
            }
            else
                HasSignature = false;

            if (jobCardItem == null)

            {
                // A new item from this constructor gets only a timestamp; Oid and JobCard are not
                // set here.
                this.JobCardItem = new JobCardItem()
                {
                    DateTime = DateTime.Now,
                };
            }
            else
                JobCardItem = jobCardItem;


            vatString = "False";
            // An existing item shows its own Vat flag. A new one shows App.Settings.VatRegistered,
            // or "False" when there are no settings, while the model's Vat is left as created.
            if (jobCardItem != null)
            {
                if (Vat == true)
                    vatString = "True";
            }
            else
            {
                vatString = "False";
                if (App.Settings != null)
                {
                    if (App.Settings.VatRegistered == true)
                        vatString = "True";
                }
            }
        }


        /// <summary>
        /// Always a new item linked to the parent's job card, with a fresh Oid and with the VAT
        /// flag and percentage taken from App.Settings. HasSignature keeps its false initial value.
        /// </summary>
        public JobCardItemDetailViewModel(JobCardDetailViewModel jobCardDetailViewModel)
        {
            IsNewItem = true;

            Title = IsNewItem ? "Add item" : "Edit item";
            double vatPercentage = 0;
            bool vatRegistered = false;
            if (App.Settings != null)
            {
                // The stored percentage is the setting divided by 100; both VAT values stay 0 and
                // false when App.Settings is null.
                vatPercentage = App.Settings.VatPercentage / 100;
                vatRegistered = App.Settings.VatRegistered;
            }

            this.JobCardItem = new JobCardItem()
            {
                Oid = Guid.NewGuid(),
                DateTime = DateTime.Now,
                JobCard = jobCardDetailViewModel.JobCard.Oid,
                Vat = vatRegistered,
                VatPercentage = vatPercentage,
            };

            if (Vat == true)
                vatString = "True";
            else
                vatString = "False";
        }

        public Guid? JobCard
        {
            get { return JobCardItem.JobCard; }
            set
            {
                JobCardItem.JobCard = value;
                OnPropertyChanged("JobCard");
            }
        }

        public bool HasSignature
        {
            get { return hasSignature; }
            set
            {
                hasSignature = value;
                OnPropertyChanged("HasSignature");
            }
        }
        public bool Vat
        {
            get { return JobCardItem.Vat; }
            set
            {
                JobCardItem.Vat = value;
                OnPropertyChanged("Vat");
            }
        }

        /// <summary>
        /// Only the exact text "True" sets Vat; "true", "False" or null all set it to false.
        /// </summary>
        public string VatString
        {
            get { return vatString; }
            set
            {
                vatString = value;
                if (vatString == "True")
                    Vat = true;
                else
                    Vat = false;
                OnPropertyChanged("VatString");
            }
        }

        /// <summary>
        /// StockCode and ItemStockCode both map to the model's ItemStockCode, but each setter
        /// announces only its own name. The Required attributes here and on Description and Item
        /// are DataAnnotations rules, which take effect only where this object is validated.
        /// </summary>
        [Required(ErrorMessage = "item is required")]
        public string StockCode
        {
            get { return JobCardItem.ItemStockCode; }
            set
            {
                JobCardItem.ItemStockCode = value;
                OnPropertyChanged("StockCode");
            }
        }

        /// <summary>
        /// Read-only view of the model flag; nothing here raises a change notification for it.
        /// </summary>
        public bool IsParent => JobCardItem.IsParent;

        public string ItemStockCode
        {
            get { return JobCardItem.ItemStockCode; }
            set
            {
                JobCardItem.ItemStockCode = value;
                OnPropertyChanged("ItemStockCode");
            }
        }

        [Required(ErrorMessage = "Description is required")]
        public string Description
        {
            get { return JobCardItem.Description; }
            set
            {
                JobCardItem.Description = value;
                OnPropertyChanged("Description");
            }
        }
        public double Quantity
        {
            get { return JobCardItem.Quantity; }
            set
            {
                JobCardItem.Quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        public double? CostPrice
        {
            get { return JobCardItem.CostPrice; }
            set
            {
                JobCardItem.CostPrice = value;
                OnPropertyChanged("CostPrice");
            }
        }
        public double? SellingPrice
        {
            get { return JobCardItem.SellingPrice; }
            set
            {
                JobCardItem.SellingPrice = value;
                OnPropertyChanged("SellingPrice");
            }
        }

        [Required(ErrorMessage = "Item is required")]
        public Guid? Item
        {
            get { return JobCardItem.Item; }
            set
            {
                JobCardItem.Item = value;
                OnPropertyChanged("Item");
            }
        }

        /// <summary>
        /// With no location stored, the user's assigned location takes precedence over the default
        /// one when it is in the list. If neither is found, an empty string is returned.
        /// App.CurrentUser must not be null on this path.
        /// </summary>
        public string LocationDescription
        {
            get
            {
                InventoryLocation inventoryLocation;
                if(this.JobCardItem.InventoryLocation == null || this.JobCardItem.InventoryLocation == Guid.Empty)
                {
                    // The default location is taken first, so it remains the answer when the
                    // assigned location is unset or not in the list.
                    inventoryLocation = InventoryLocationList.Where(i => i.DefaultLocation == true).FirstOrDefault();
                    if (App.CurrentUser.AssignedInventoryLocation != null && App.CurrentUser.AssignedInventoryLocation != Guid.Empty)
                        inventoryLocation = InventoryLocationList.Where(i => i.Oid == App.CurrentUser.AssignedInventoryLocation).FirstOrDefault() ?? inventoryLocation;
                }
                else 
                    inventoryLocation = InventoryLocationList.Where(i => i.Oid == this.JobCardItem.InventoryLocation).FirstOrDefault();
                // A stored location Oid that is missing from the list reaches here as null and
                // gives an empty string, with no fallback to the default or assigned location.
                if (inventoryLocation != null)
                    return inventoryLocation.Location;
                return "";
            }
        }

        /// <summary>
        /// Takes the first item whose StockCode matches and copies its fields through the property
        /// setters, so each change is announced. Quantity is reset to 1, overwriting any quantity
        /// already entered. No match leaves the line unchanged.
        /// </summary>
        public void GetSelectedItem(string StockCode)
        {
            var selectedItem = LocalRepository.ItemList.Where(i => i.StockCode == StockCode).FirstOrDefault();

            if (selectedItem != null)
            {
                ItemStockCode = selectedItem.StockCode;
                Description = selectedItem.Description;
                CostPrice = selectedItem.CostPrice;
                SellingPrice = selectedItem.SellingPrice;
                Item = selectedItem.Oid;
                Quantity = 1;
            }
        }

        /// <summary>
        /// Matches on location text across every inventory location, and the first match wins. The
        /// Oid is written straight to the model, so no notification is raised, and text with no
        /// match leaves the location as it was.
        /// </summary>
        public void GetSelectedLocation(string Location)
        {
            var selectedItem = LocalRepository.InventoryLocationList.Where(i => i.Location == Location).FirstOrDefault();

            if (selectedItem != null)
            {
                this.JobCardItem.InventoryLocation = selectedItem.Oid;
            }
        }
    }
}
