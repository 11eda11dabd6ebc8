using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using TorsaTo.Services;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// One line of a mass inventory movement. The member names match MassInventoryMovementItem,
    /// because AutoMapper copies between the two by name.
    /// </summary>
    public class MassInventoryMovementItemDetailViewModel : BaseViewModel
    {
        private bool isNewItem;
        private Guid? item;
        private string itemStockCode;
        private string itemDescription;
        private double quantity;

        /// <summary>
        /// A new line gets its own Oid at once; a mapped line has it overwritten by the model's.
        /// </summary>
        public MassInventoryMovementItemDetailViewModel()
        {
            Oid = Guid.NewGuid();
            Title = "Edit item";
        }

        public bool IsNewItem
        {
            get { return isNewItem; }
            set
            {
                isNewItem = value;
                Title = isNewItem ? "Add item" : "Edit item";
            }
        }

        public Guid Oid { get; set; }
        public Guid MassInventoryMovement { get; set; }

        [Required(ErrorMessage = "Item is required")]
        public Guid? Item
        {
            get { return item; }
            set
            {
                item = value;
                OnPropertyChanged("Item");
                OnPropertyChanged("IsParentStyle");
            }
        }

        public string ItemStockCode
        {
            get { return itemStockCode; }
            set
            {
                itemStockCode = value;
                OnPropertyChanged("ItemStockCode");
            }
        }

        public string ItemDescription
        {
            get { return itemDescription; }
            set
            {
                itemDescription = value;
                OnPropertyChanged("ItemDescription");
            }
        }

        [Range(double.Epsilon, double.MaxValue, ErrorMessage = "Quantity must be greater than zero")]
        public double Quantity
        {
            get { return quantity; }
            set
            {
                quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        [JsonIgnore]
        public ObservableCollection<string> StockCodeList => LocalRepository.StockCodeList;

        /// <summary>
        /// Items that have child items are shown in bold.
        /// </summary>
        [JsonIgnore]
        public FontAttributes IsParentStyle => Item != null && LocalRepository.ChildItemListFull.Any(c => c.ParentItem == Item) ? FontAttributes.Bold : FontAttributes.None;

        /// <summary>
        /// Copies the picked item's code, description and Oid. An unknown code changes nothing,
        /// and the quantity is left as entered.
        /// </summary>
        public void GetSelectedItem(string stockCode)
        {
            var selectedItem = LocalRepository.ItemList.Where(i => i.StockCode == stockCode).FirstOrDefault();

            if (selectedItem != null)
            {
                ItemStockCode = selectedItem.StockCode;
                ItemDescription = selectedItem.Description;
                Item = selectedItem.Oid;
            }
        }
    }
}
