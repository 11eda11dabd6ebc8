using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using AutoMapper;
using Microsoft.AppCenter.Crashes;
using TorsaTo.Models;
using TorsaTo.Services;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// One movement of stock from one inventory location to another, with its lines. The member
    /// names match MassInventoryMovement, because AutoMapper copies between the two by name.
    /// </summary>
    public class MassInventoryMovementDetailViewModel : BaseViewModel
    {
        private readonly IMapper _mapper;
        private ObservableCollection<MassInventoryMovementItemDetailViewModel> massInventoryMovementItem;
        private Guid? fromLocation;
        private Guid? toLocation;

        /// <summary>
        /// A new movement gets its own Oid at once, because its lines copy it; a mapped movement
        /// has it overwritten by the model's.
        /// </summary>
        public MassInventoryMovementDetailViewModel()
        {
            _mapper = AppBootstrapper.CreateMapper();
            Oid = Guid.NewGuid();
            DateOfIssue = DateTime.Now;
            MassInventoryMovementItem = new ObservableCollection<MassInventoryMovementItemDetailViewModel>();
        }

        public bool IsNew { get; set; }
        public Guid Oid { get; set; }
        public string PickingSlipNumber { get; set; }
        public DateTime DateOfIssue { get; set; }
        public string FromLocationName { get; set; }
        public string ToLocationName { get; set; }

        /// <summary>
        /// Setting a location also sets its name, when the location is in the list.
        /// </summary>
        [Required(ErrorMessage = "From location is required")]
        public Guid? FromLocation
        {
            get { return fromLocation; }
            set
            {
                fromLocation = value;
                FromLocationName = GetLocationName(value) ?? FromLocationName;
                OnPropertyChanged("FromLocation");
            }
        }

        [Required(ErrorMessage = "To location is required")]
        public Guid? ToLocation
        {
            get { return toLocation; }
            set
            {
                toLocation = value;
                ToLocationName = GetLocationName(value) ?? ToLocationName;
                OnPropertyChanged("ToLocation");
            }
        }

        public ObservableCollection<MassInventoryMovementItemDetailViewModel> MassInventoryMovementItem
        {
            get { return massInventoryMovementItem; }
            set
            {
                massInventoryMovementItem = value;
                OnPropertyChanged("MassInventoryMovementItem");
            }
        }

        /// <summary>
        /// Returns the Oid of the location with this text, or null when there is none.
        /// </summary>
        public Guid? GetSelectedLocation(string location)
        {
            return LocalRepository.InventoryLocationList.Where(i => i.Location == location).Select(i => (Guid?)i.Oid).FirstOrDefault();
        }

        private static string GetLocationName(Guid? oid)
        {
            return LocalRepository.InventoryLocationList.Where(i => i.Oid == oid).Select(i => i.Location).FirstOrDefault();
        }

        /// <summary>
        /// Lines of a new movement are sent with the movement when it is saved, so only lines of a
        /// saved movement go to the server here. A listed line is no longer new, so saving it again edits it.
        /// </summary>
        public async Task CreateMassInventoryMovementItem(MassInventoryMovementItemDetailViewModel massInventoryMovementItemDetailViewModel)
        {
            try
            {
                MassInventoryMovementItem.Add(massInventoryMovementItemDetailViewModel);
                massInventoryMovementItemDetailViewModel.IsNewItem = false;
                if (!IsNew)
                {
                    await ZendeRexDataStore.CreateMassInventoryMovementItemAsync(_mapper.Map<MassInventoryMovementItem>(massInventoryMovementItemDetailViewModel));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task UpdateMassInventoryMovementItem(MassInventoryMovementItemDetailViewModel massInventoryMovementItemDetailViewModel)
        {
            try
            {
                if (!IsNew)
                {
                    await ZendeRexDataStore.UpdateMassInventoryMovementItemAsync(_mapper.Map<MassInventoryMovementItem>(massInventoryMovementItemDetailViewModel));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// A new movement has no lines on the server yet, so nothing is loaded for it.
        /// </summary>
        public void ExecuteLoadItemsCommand()
        {
            if (IsBusy || IsNew)
                return;

            IsBusy = true;

            try
            {
                var cache = BlobCache.LocalMachine;
                cache.GetAndFetchLatest("massInventoryMovementItems", ZendeRexDataStore.GetRemoteMassInventoryMovementItemsAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero)
                    .Subscribe(items =>
                    {
                        if (items == null)
                        {
                            cache.Invalidate("massInventoryMovementItems");
                            return;
                        }
                        MassInventoryMovementItem = new ObservableCollection<MassInventoryMovementItemDetailViewModel>(_mapper.Map<IEnumerable<MassInventoryMovementItemDetailViewModel>>(items.Where(i => i.MassInventoryMovement == Oid)));
                    }, ex => { });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
