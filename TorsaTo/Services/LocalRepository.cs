/*
 * Holds the app's in-memory cache as process-wide static state. It covers reference data
 * (statuses, makes, models, clients, locations, teams, employees, items), job card records, stock
 * take and mass inventory movement lists, and three flags for connectivity, cache population and
 * sync progress. There are no methods. Other code fills, reads and swaps these collections through
 * the static properties, so every page and service that touches them shares the same instances.
 * Because the collections are ObservableCollection, views bound to one instance see its adds and
 * removes. Assigning a new instance through a setter, however, raises nothing, so anything still
 * holding the old instance keeps showing the old contents.
 */
using TorsaTo.Models;
using TorsaTo.ViewModels;
using TorsaTo.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TorsaTo.Services
{
    /// <summary>
    /// Being static, the class has exactly one copy of each collection per process. The field
    /// initializers run the first time any member of the type is touched. Nothing here locks, so
    /// callers must coordinate concurrent writers, such as a sync running alongside UI code.
    /// </summary>
    public static class LocalRepository
    {
        #region Cached Data

        #region Collections

        /// <summary>
        /// Starts as an empty collection rather than null, so readers can bind or enumerate before
        /// any data has been loaded.
        /// </summary>
        private static ObservableCollection<Status> statusList = new ObservableCollection<Status>();
        public static ObservableCollection<Status> StatusList
        {
            get => statusList;
            set
            {
                // This is reference comparison, since ObservableCollection does not overload the
                // operator. Assigning the same instance again is skipped. A different instance
                // with identical items still replaces the field.
                if (statusList != value)
                {
                    // Swapping the field does not carry over CollectionChanged handlers or
                    // bindings from the previous instance. Code that captured StatusList earlier
                    // keeps the old items until it reads the property again.
                    statusList = value;
                }
            }
        }

        /// <summary>
        /// Make and Model are cached as separate flat lists. No relationship between them is kept
        /// or checked in this class.
        /// </summary>
        private static ObservableCollection<Make> makeList = new ObservableCollection<Make>();
        public static ObservableCollection<Make> MakeList
        {
            get => makeList;
            set
            {
                if (makeList != value)
                {
                    makeList = value;
                }
            }
        }

        private static ObservableCollection<Model> modelList = new ObservableCollection<Model>();
        public static ObservableCollection<Model> ModelList
        {
            get => modelList;
            set
            {
                if (modelList != value)
                {
                    modelList = value;
                }
            }
        }

        /// <summary>
        /// Like its neighbours, the setter only replaces the reference. Mutating the returned
        /// instance (Add, Clear) is what notifies bound views.
        /// </summary>
        private static ObservableCollection<EquipmentType> equipmentTypeList = new ObservableCollection<EquipmentType>();
        public static ObservableCollection<EquipmentType> EquipmentTypeList
        {
            get => equipmentTypeList;
            set
            {
                if (equipmentTypeList != value)
                {
                    equipmentTypeList = value;
                }
            }
        }
        /// <summary>
        /// A string list kept alongside StatusList. Nothing in this class derives it from
        /// StatusList or keeps the two in step, so whoever reloads one must also rebuild the other.
        /// </summary>
        private static ObservableCollection<string> statusDescriptionList = new ObservableCollection<string>();
        public static ObservableCollection<string> StatusDescriptionList
        {
            get => statusDescriptionList;
            set
            {
                if (statusDescriptionList != value)
                {
                    statusDescriptionList = value;
                }
            }
        }

        /// <summary>
        /// Starts empty and, like the other cached lists, is filled only by code outside this
        /// class.
        /// </summary>
        private static ObservableCollection<ChildItem> childItemListFull = new ObservableCollection<ChildItem>();
        public static ObservableCollection<ChildItem> ChildItemListFull
        {
            get => childItemListFull;
            set
            {
                if (childItemListFull != value)
                {
                    childItemListFull = value;
                }
            }
        }

        private static ObservableCollection<JobType> jobTypeList = new ObservableCollection<JobType>();
        public static ObservableCollection<JobType> JobTypeList
        {
            get => jobTypeList;
            set
            {
                if (jobTypeList != value)
                {
                    jobTypeList = value;
                }
            }
        }
        /// <summary>
        /// A string list alongside JobTypeList. It is not computed from JobTypeList here, so its
        /// count and order match only if the loading code makes them match.
        /// </summary>
        private static ObservableCollection<string> jobTypeDescriptionList = new ObservableCollection<string>();
        public static ObservableCollection<string> JobTypeDescriptionList
        {
            get => jobTypeDescriptionList;
            set
            {
                if (jobTypeDescriptionList != value)
                {
                    jobTypeDescriptionList = value;
                }
            }
        }

        /// <summary>
        /// Same guarded-setter pattern as the other reference-data lists. Same-instance assignments
        /// are skipped and any other instance replaces the field.
        /// </summary>
        private static ObservableCollection<MobilePropertyOverride> mobilePropertyOverrideList = new ObservableCollection<MobilePropertyOverride>();
        public static ObservableCollection<MobilePropertyOverride> MobilePropertyOverrideList
        {
            get => mobilePropertyOverrideList;
            set
            {
                if (mobilePropertyOverrideList != value)
                {
                    mobilePropertyOverrideList = value;
                }
            }
        }

        private static ObservableCollection<Client> clientList = new ObservableCollection<Client>();
        public static ObservableCollection<Client> ClientList
        {
            get => clientList;
            set
            {
                if (clientList != value)
                {
                    clientList = value;
                }
            }
        }

        /// <summary>
        /// A string list alongside ClientList. It is not built from ClientList here, so the two
        /// must be refreshed together by their caller.
        /// </summary>
        private static ObservableCollection<string> clientFullNameList = new ObservableCollection<string>();

        public static ObservableCollection<string> ClientFullNameList
        {
            get => clientFullNameList;
            set
            {
                if (clientFullNameList != value)
                {
                    clientFullNameList = value;
                }
            }
        }

        private static ObservableCollection<Location> locationList = new ObservableCollection<Location>();
        public static ObservableCollection<Location> LocationList
        {
            get => locationList;
            set
            {
                if (locationList != value)
                {
                    locationList = value;
                }
            }
        }

        /// <summary>
        /// ClientContact and Location are cached independently of ClientList. No filtering by
        /// client happens in this class.
        /// </summary>
        private static ObservableCollection<ClientContact> clientContactList = new ObservableCollection<ClientContact>();
        public static ObservableCollection<ClientContact> ClientContactList
        {
            get => clientContactList;
            set
            {
                if (clientContactList != value)
                {
                    clientContactList = value;
                }
            }
        }

        private static ObservableCollection<Checklist> checklistList = new ObservableCollection<Checklist>();
        public static ObservableCollection<Checklist> ChecklistList
        {
            get => checklistList;
            set
            {
                if (checklistList != value)
                {
                    checklistList = value;
                }
            }
        }

        private static ObservableCollection<Team> teamList = new ObservableCollection<Team>();
        public static ObservableCollection<Team> TeamList
        {
            get => teamList;
            set
            {
                if (teamList != value)
                {
                    teamList = value;
                }
            }
        }

        /// <summary>
        /// EmployeeList and TeamList are separate caches. JobCardTeamEmployeeList below holds
        /// TeamEmployee records distinct from both.
        /// </summary>
        private static ObservableCollection<Employee> employeeList = new ObservableCollection<Employee>();
        public static ObservableCollection<Employee> EmployeeList
        {
            get => employeeList;
            set
            {
                if (employeeList != value)
                {
                    employeeList = value;
                }
            }
        }


        /// <summary>
        /// This setter assigns without comparing first. Because the guarded setters do nothing
        /// besides the assignment, the end state is the same either way.
        /// </summary>
        private static ObservableCollection<TeamEmployee> jobCardTeamEmployeeList = new ObservableCollection<TeamEmployee>();
        public static ObservableCollection<TeamEmployee> JobCardTeamEmployeeList
        {
            get => jobCardTeamEmployeeList;
            set
            {
                jobCardTeamEmployeeList = value;
            }
        }

        /// <summary>
        /// Job card child collections start empty and are replaced or mutated wholesale by outside
        /// code. Each is a separate instance, with no link to JobCardList held here.
        /// </summary>
        private static ObservableCollection<JobCardItem> jobCardItemsFull = new ObservableCollection<JobCardItem>();
        public static ObservableCollection<JobCardItem> JobCardItemsFull
        {
            get => jobCardItemsFull;
            set
            {
                jobCardItemsFull = value;
            }
        }

        private static ObservableCollection<JobCardNote> jobCardNotesFull = new ObservableCollection<JobCardNote>();
        public static ObservableCollection<JobCardNote> JobCardNotesFull
        {
            get => jobCardNotesFull;
            set
            {
                jobCardNotesFull = value;
            }
        }

        /// <summary>
        /// The only job card collection whose setter has the reference-equality guard. Its
        /// observable behaviour still matches the unguarded ones.
        /// </summary>
        private static ObservableCollection<JobCardChecklist> jobCardChecklistsFull = new ObservableCollection<JobCardChecklist>();
        public static ObservableCollection<JobCardChecklist> JobCardChecklistsFull
        {
            get => jobCardChecklistsFull;
            set
            {
                if (jobCardChecklistsFull != value)
                {
                    jobCardChecklistsFull = value;
                }
            }
        }

        private static ObservableCollection<JobCardTimeLog> jobCardTimeLogsFull = new ObservableCollection<JobCardTimeLog>();
        public static ObservableCollection<JobCardTimeLog> JobCardTimeLogsFull
        {
            get => jobCardTimeLogsFull;
            set
            {
                jobCardTimeLogsFull = value;
            }
        }
        /// <summary>
        /// One of two independent JobCardImage collections (see JobCardImages below). Adding to one
        /// does not affect the other.
        /// </summary>
        private static ObservableCollection<JobCardImage> jobCardImagesFull = new ObservableCollection<JobCardImage>();
        public static ObservableCollection<JobCardImage> JobCardImagesFull
        {
            get => jobCardImagesFull;
            set
            {
                jobCardImagesFull = value;
            }
        }

        private static ObservableCollection<JobCardEquipment> jobCardEquipmentFull = new ObservableCollection<JobCardEquipment>();
        public static ObservableCollection<JobCardEquipment> JobCardEquipmentFull
        {
            get => jobCardEquipmentFull;
            set
            {
                jobCardEquipmentFull = value;
            }
        }

        /// <summary>
        /// Items, stock codes and inventory locations are each cached on their own. Nothing here
        /// ties an Item to its entry in StockCodeList.
        /// </summary>
        private static ObservableCollection<Item> itemList = new ObservableCollection<Item>();
        public static ObservableCollection<Item> ItemList
        {
            get => itemList;
            set
            {
                itemList = value;
            }
        }

        /// <summary>
        /// A string list alongside ItemList. Keeping its entries consistent with ItemList is left
        /// to the code that loads both.
        /// </summary>
        private static ObservableCollection<string> stockCodeList = new ObservableCollection<string>();
        public static ObservableCollection<string> StockCodeList
        {
            get => stockCodeList;
            set
            {
                stockCodeList = value;
            }
        }

        private static ObservableCollection<InventoryLocation> inventoryLocationList = new ObservableCollection<InventoryLocation>();
        public static ObservableCollection<InventoryLocation> InventoryLocationList
        {
            get => inventoryLocationList;
            set
            {
                inventoryLocationList = value;
            }
        }

        /// <summary>
        /// A string list alongside InventoryLocationList, with the same pairing rule: the two are
        /// reloaded together by their caller or drift apart.
        /// </summary>
        private static ObservableCollection<string> inventoryLocationDescriptionList = new ObservableCollection<string>();
        public static ObservableCollection<string> InventoryLocationDescriptionList
        {
            get => inventoryLocationDescriptionList;
            set
            {
                inventoryLocationDescriptionList = value;
            }
        }

        /// <summary>
        /// A second JobCardImage collection, distinct from JobCardImagesFull. Both start as
        /// separate empty instances.
        /// </summary>
        private static ObservableCollection<JobCardImage> jobCardImages = new ObservableCollection<JobCardImage>();
        public static ObservableCollection<JobCardImage> JobCardImages
        {
            get => jobCardImages;
            set
            {
                jobCardImages = value;
            }
        }

        /// <summary>
        /// Unlike every other collection here, it has no initializer and stays null until assigned.
        /// Enumerating it, reading Count or binding to it before the first assignment throws
        /// NullReferenceException or binds to nothing.
        /// </summary>
        private static ObservableCollection<JobCard> jobCardList;

        public static ObservableCollection<JobCard> JobCardList
        {
            get => jobCardList;
            set
            {
                jobCardList = value;
            }
        }

        /// <summary>
        /// Equipment is cached separately from JobCardEquipmentFull. Nothing here relates the two.
        /// </summary>
        private static ObservableCollection<Equipment> equipmentList = new ObservableCollection<Equipment>();
        public static ObservableCollection<Equipment> EquipmentList
        {
            get => equipmentList;
            set
            {
                equipmentList = value;
            }
        }

        private static ObservableCollection<FaultType> faultTypeList = new ObservableCollection<FaultType>();
        public static ObservableCollection<FaultType> FaultTypeList
        {
            get => faultTypeList;
            set
            {
                faultTypeList = value;
            }
        }

        /// <summary>
        /// Starts empty. The setter swaps the reference unconditionally, so bindings to the old
        /// instance do not see the replacement.
        /// </summary>
        private static ObservableCollection<QuantityOnHand> quantityOnHandList = new ObservableCollection<QuantityOnHand>();
        public static ObservableCollection<QuantityOnHand> QuantityOnHandList
        {
            get => quantityOnHandList;
            set
            {
                quantityOnHandList = value;
            }
        }
        
        #endregion

        #region Cache Properties
        /// <summary>
        /// A boolean stating whether the app has a connection to the API
        /// </summary>
        private static bool isOnline = true;
        /// <summary>
        /// A boolean stating whether the data cache is populated 
        /// </summary>
        private static bool isDataCached = true;
        /// <summary>
        /// A boolean stating whether there is a sync operation in progress
        /// </summary>
        private static bool isSyncInProgress = false;

        /// <summary>
        /// A boolean stating whether the app has a connection to the API
        /// </summary>
        public static bool IsOnline { get => isOnline; set => isOnline = value; }
        /// <summary>
        /// A boolean stating whether the data cache is populated 
        /// </summary>
        public static bool IsDataCached { get => isDataCached; set => isDataCached = value; }
        /// <summary>
        /// A boolean stating whether there is a sync operation in progress
        /// </summary>
        public static bool IsSyncInProgress { get => isSyncInProgress; set => isSyncInProgress = value; }

        #endregion

        #endregion

        #region Stock Take
        /// <summary>
        /// Stock take headers. They are independent of StockTakeItemList below, and no parent-child
        /// filtering is done in this class.
        /// </summary>
        private static ObservableCollection<StockTake> stockTakeList = new ObservableCollection<StockTake>();
        public static ObservableCollection<StockTake> StockTakeList
        {
            get => stockTakeList;
            set
            {
                if (stockTakeList != value)
                {
                    stockTakeList = value;
                }
            }
        }

        /// <summary>
        /// Stock take lines, held in one flat collection. Selecting the lines for a given stock
        /// take is left to callers.
        /// </summary>
        private static ObservableCollection<StockTakeItem> stockTakeItemList = new ObservableCollection<StockTakeItem>();
        public static ObservableCollection<StockTakeItem> StockTakeItemList
        {
            get => stockTakeItemList;
            set
            {
                if (stockTakeItemList != value)
                {
                    stockTakeItemList = value;
                }
            }
        }
		#endregion

		#region Mass Inventory Movement
		/// <summary>
		/// Mass inventory movement headers, cached with the same guarded setter as the stock take
		/// lists.
		/// </summary>
		private static ObservableCollection<MassInventoryMovement> massInventoryMovementList = new ObservableCollection<MassInventoryMovement>();
		public static ObservableCollection<MassInventoryMovement> MassInventoryMovementList
		{
			get => massInventoryMovementList;
			set
			{
				if (massInventoryMovementList != value)
				{
					massInventoryMovementList = value;
				}
			}
		}

		/// <summary>
		/// Movement lines, held flat and separately from MassInventoryMovementList. Replacing
		/// either list leaves the other unchanged.
		/// </summary>
		private static ObservableCollection<MassInventoryMovementItem> massInventoryMovementItemList = new ObservableCollection<MassInventoryMovementItem>();
		public static ObservableCollection<MassInventoryMovementItem> MassInventoryMovementItemList
		{
			get => massInventoryMovementItemList;
			set
			{
				if (massInventoryMovementItemList != value)
				{
					massInventoryMovementItemList = value;
				}
			}
		}
		#endregion
	}
}
