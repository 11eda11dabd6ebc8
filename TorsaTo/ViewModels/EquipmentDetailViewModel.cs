/*
 * Backs the add and edit equipment form by wrapping one Equipment object and exposing its fields
 * as bindable properties that write straight through to it. Picker choices arrive as display text:
 * the GetSelected methods look up the matching client, location, make, model or equipment type by
 * that text and store its Oid. The Description properties turn the stored Oid back into text. The
 * lookup collections are read from and written to LocalRepository rather than held here, and they
 * must be filled before any lookup runs. Picking a client refilters the location names and picking
 * a make refilters the model names; for an existing unit both filters run once in the constructor.
 */
using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.ObjectModel;

namespace TorsaTo.ViewModels
{
    public  class EquipmentDetailViewModel : BaseViewModel     
    {
        /// <summary>
        /// Hold the filtered names built by PopulateLocationList and PopulateModelList. For new
        /// equipment they stay null until a client or make is picked.
        /// </summary>
        private ObservableCollection<string> locationDescriptionList;
        private ObservableCollection<string> modelDescriptionList;

        /// <summary>
        /// Edits go into this object itself, so for an existing unit the instance passed to the
        /// constructor is changed in place.
        /// </summary>
        public Equipment Equipment { get; set; }

        public bool IsNewEquipment { get; set; }
        public EquipmentDetailViewModel(Equipment equipment = null)
        {
            IsNewEquipment = (equipment == null) ? true : false;
            Title = (IsNewEquipment == true) ? "Add equipment" : "Edit equipment";

            if (equipment == null)
            {
                // A new unit gets a fresh Oid, both dates set to now and zero hours between
                // services. Its client, make, model, type and location ids keep whatever defaults
                // Equipment gives them.
                Equipment = new Equipment()
                {
                    Oid = Guid.NewGuid(),
                    DateManufactured = DateTime.Now,
                    DatePurchased = DateTime.Now,
                    HoursBetweenServices = 0.0,
                    LastServiceDate = new DateTime(2000, 1, 1)
                };
            }
            else
            {
                Equipment = equipment;
                // An existing unit offers its client's locations and its make's models at once.
                PopulateLocationList();
                PopulateModelList();
            }

        }

        [Required(ErrorMessage = "Client is required")]
        public Guid Client
        {
            get => Equipment.Client;
            // Only the Client name is raised here, so ClientFullName shows the change only when it
            // is read again.
            set { Equipment.Client = value; OnPropertyChanged("Client"); }
        }

        [Required(ErrorMessage = "Serial Number is required")]
        public string SerialNumber
        {
            get => Equipment.SerialNumber;
            set { Equipment.SerialNumber = value; OnPropertyChanged("SerialNumber"); }
        }
        public Guid Make
        {
            get => Equipment.Make;
            set { Equipment.Make = value; OnPropertyChanged("Make"); }
        }
        public Guid Model
        {
            get => Equipment.Model;
            set { Equipment.Model = value; OnPropertyChanged("Model"); }
        }

        [Required(ErrorMessage = "Equipment type is required")]
        public Guid EquipmentType
        {
            get => Equipment.EquipmentType;
            set { Equipment.EquipmentType = value; OnPropertyChanged("EquipmentType"); }
        }
        public int Warranty
        {
            get => Equipment.Warranty;
            set { Equipment.Warranty = value; OnPropertyChanged("Warranty"); }
        }
        public DateTime? DateManufactured
        {
            get => Equipment.DateManufactured;
            set { Equipment.DateManufactured = value; OnPropertyChanged("DateManufactured"); }
        }
        public DateTime? DatePurchased
        {
            get => Equipment.DatePurchased;
            set { Equipment.DatePurchased = value; OnPropertyChanged("DatePurchased"); }
        }
        public string Accessories
        {
            get => Equipment.Accessories;
            set { Equipment.Accessories = value; OnPropertyChanged("Accessories"); }
        }

        [Required(ErrorMessage = "Location is required")]
        public Guid Location
        {
            get => Equipment.Location;
            set { Equipment.Location = value; OnPropertyChanged("Location"); }
        }
        public DateTime LastServiceDate
        {
            get => Equipment.LastServiceDate;
            set { Equipment.LastServiceDate = value; OnPropertyChanged("LastServiceDate"); }
        }

        public string ClientFullName
        {
            get
            {
                // An empty id gives empty text without searching ClientList. An id with no match
                // also gives empty text, and if ids repeat the first match wins. The other
                // Description properties follow the same rule.
                if (Equipment.Client == Guid.Empty)
                {
                    return "";
                }

                var selectedClient = ClientList.Where(i => i.Oid == Equipment.Client).FirstOrDefault();

                if (selectedClient != null)
                {
                    return selectedClient.FullName;
                }

                return "";
            }
        }

        public ObservableCollection<Client> ClientList
        {
            // Both getter and setter go to LocalRepository, so an assignment replaces the list
            // there. It notifies only when a different instance is given.
            get => LocalRepository.ClientList;
            set
            {
                if (LocalRepository.ClientList != value)
                {
                    LocalRepository.ClientList = value;
                    OnPropertyChanged(nameof(ClientList));
                }
            }
        }

        public ObservableCollection<string> ClientFullNameList
        {
            get => LocalRepository.ClientFullNameList;
            set
            {
                if (LocalRepository.ClientFullNameList != value)
                {
                    LocalRepository.ClientFullNameList = value;
                    OnPropertyChanged(nameof(ClientFullNameList));
                }
            }
        }

        /// <summary>
        /// Unlike the repository-backed lists, this setter notifies on every assignment, even when
        /// the same instance is assigned again.
        /// </summary>
        public ObservableCollection<string> LocationDescriptionList
        {
            get => locationDescriptionList;
            set
            {
                locationDescriptionList = value;
                OnPropertyChanged(nameof(LocationDescriptionList));
            }
        }

        public string LocationDescription
        {
            get
            {
                if (Equipment.Location == Guid.Empty)
                {
                    return "";
                }

                // Searches the full LocationList, which holds the locations of every client, not
                // only the filtered names offered for the current client.
                var selectedLocation = LocationList.Where(i => i.Oid == Equipment.Location).FirstOrDefault();

                if (selectedLocation != null)
                {
                    return selectedLocation.FullAddress;
                }

                return "";
            }
        }

        public ObservableCollection<Make> MakeList
        {
            get => LocalRepository.MakeList;
            set
            {
                if (LocalRepository.MakeList != value)
                {
                    LocalRepository.MakeList = value;
                    OnPropertyChanged(nameof(MakeList));
                }
            }
        }

        public ObservableCollection<string> MakeDescriptionList
        {
            // Built anew on each read from MakeList, in MakeList's order, and it raises no change
            // notification of its own.
            get => new ObservableCollection<string>(MakeList.Select(l => l.Name));
        }

        public string MakeDescription
        {
            get
            {
                if (Equipment.Make == Guid.Empty)
                {
                    return "";
                }

                var selectedMake = MakeList.Where(i => i.Oid == Equipment.Make).FirstOrDefault();

                if (selectedMake != null)
                {
                    return selectedMake.Name;
                }

                return "";
            }
        }

        public ObservableCollection<Model> ModelList
        {
            get => LocalRepository.ModelList;
            set
            {
                if (LocalRepository.ModelList != value)
                {
                    LocalRepository.ModelList = value;
                    OnPropertyChanged(nameof(ModelList));
                }
            }
        }

        public ObservableCollection<string> ModelDescriptionList
        {
            get => modelDescriptionList;
            set
            {
                modelDescriptionList = value;
                OnPropertyChanged(nameof(ModelDescriptionList));
            }
        }

        public string ModelDescription
        {
            get
            {
                if (Equipment.Model == Guid.Empty)
                {
                    return "";
                }

                var selectedModel = ModelList.Where(i => i.Oid == Equipment.Model).FirstOrDefault();

                if (selectedModel != null)
                {
                    return selectedModel.Name;
                }

                return "";
            }
        }

        public ObservableCollection<EquipmentType> EquipmentTypeList
        {
            get => LocalRepository.EquipmentTypeList;
            set
            {
                if (LocalRepository.EquipmentTypeList != value)
                {
                    LocalRepository.EquipmentTypeList = value;
                    OnPropertyChanged(nameof(EquipmentTypeList));
                }
            }
        }

        public ObservableCollection<string> EquipmentTypeDescriptionList
        {
            // Rebuilt on each read in the same way, listing the Type text of every equipment type.
            get => new ObservableCollection<string>(EquipmentTypeList.Select(l => l.Type));
        }

        public string EquipmentTypeDescription
        {
            get
            {
                if (Equipment.EquipmentType == Guid.Empty)
                {
                    return "";
                }

                var selectedEquipmentType = EquipmentTypeList.Where(i => i.Oid == Equipment.EquipmentType).FirstOrDefault();

                if (selectedEquipmentType != null)
                {
                    return selectedEquipmentType.Type;
                }

                return "";
            }
        }

        public ObservableCollection<Location> LocationList
        {
            get => LocalRepository.LocationList;
            set
            {
                if (LocalRepository.LocationList != value)
                {
                    LocalRepository.LocationList = value;
                    OnPropertyChanged(nameof(LocationList));
                }
            }
        }

        public void GetSelectedClient(string FullName)
        {
            // Matches by FullName and takes the first client if two share a name; with no match
            // nothing changes. The previously chosen Location is kept as is, even if it belongs to
            // another client.
            var selectedClient = ClientList.Where(i => i.FullName == FullName).FirstOrDefault();

            if (selectedClient != null)
            {
                // Goes through the Client setter so the Client change is raised, then rebuilds the
                // location names for the new client.
                Client = selectedClient.Oid;
                PopulateLocationList();
            }
        }

        public void GetSelectedLocation(string location)
        {
            var selectedLocation = LocationList.Where(i => i.FullAddress == location).FirstOrDefault();

            if (selectedLocation != null)
            {
                // Writes Equipment.Location directly, so no Location change is raised.
                Equipment.Location = selectedLocation.Oid;
            }
        }

        public void GetSelectedMake(string make)
        {
            var selectedMake = MakeList.Where(i => i.Name == make).FirstOrDefault();

            if (selectedMake != null)
            {
                // Writes Make directly, so no Make change is raised, then rebuilds the model
                // names. Model keeps its previous id.
                Equipment.Make = selectedMake.Oid;
                PopulateModelList();
            }
        }

        public void GetSelectedModel(string model)
        {
            // Matches by Name across the whole ModelList, not only the models of the chosen make.
            // A name shared by two makes therefore resolves to the first one in the full list.
            var selectedModel = ModelList.Where(i => i.Name == model).FirstOrDefault();

            if (selectedModel != null)
            {
                Equipment.Model = selectedModel.Oid;
            }
        }

        public void GetSelectedEquipmentType(string equipmentType)
        {
            // Same lookup by Type text; with no match, the current EquipmentType stays.
            var selectedEquipmentType = EquipmentTypeList.Where(i => i.Type == equipmentType).FirstOrDefault();

            if (selectedEquipmentType != null)
            {
                Equipment.EquipmentType = selectedEquipmentType.Oid;
            }
        }

        private void PopulateLocationList()
        {
            try
            {
                // Keeps the current client's locations whose FullAddress is not the empty string.
                // A null address is still kept, because only string.Empty is excluded. For
                // example, a client with addresses "A", "" and "B" gives ["A", "B"]. Any exception
                // leaves the previous list in place.
                LocationDescriptionList = new ObservableCollection<string>(LocationList.Where(l => l.Client == Equipment.Client && l.FullAddress != string.Empty).Select(l => l.FullAddress));
            }
            catch (Exception)
            {
            }
        }

        private void PopulateModelList()
        {
            try
            {
                // Keeps the names of models whose Make equals the current Make. For example,
                // models X and Y under the chosen make and Z under another give ["X", "Y"]. When
                // Make is empty, only models with an empty Make match. Any exception leaves the
                // previous list in place.
                ModelDescriptionList = new ObservableCollection<string>(ModelList.Where(l => l.Make == Equipment.Make).Select(l => l.Name));
            }
            catch (Exception)
            {
            }
        }
    }
}
