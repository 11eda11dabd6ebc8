using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Microsoft.AppCenter.Crashes;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.Views;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// The equipment register. Add and edit requests arrive over MessagingCenter from
    /// EquipmentDetailPage as "SaveEquipment" and "UpdateEquipment".
    /// </summary>
    public class EquipmentViewModel : BaseViewModel
    {
        public ObservableCollection<Equipment> EquipmentList
        {
            get { return LocalRepository.EquipmentList; }
        }

        public EquipmentViewModel()
        {
            Title = "Equipment";

            MessagingCenter.Subscribe<EquipmentDetailPage, Equipment>(this, "SaveEquipment", async (sender, equipment) =>
            {
                await CreateEquipment(equipment);
            });
            MessagingCenter.Subscribe<EquipmentDetailPage, Equipment>(this, "UpdateEquipment", async (sender, equipment) =>
            {
                await UpdateEquipment(equipment);
            });
        }

        /// <summary>
        /// The store adds the equipment to the shared list and the cache before sending it. The
        /// register is then reloaded, so the list shows the description, client company and
        /// location name the service gives the unit.
        /// </summary>
        async Task CreateEquipment(Equipment equipment)
        {
            try
            {
                await ZendeRexDataStore.CreateEquipmentAsync(equipment);
                LoadEquipment();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while saving the equipment. The error is {ex.Message}", "OK");
            }
        }

        async Task UpdateEquipment(Equipment equipment)
        {
            try
            {
                await ZendeRexDataStore.UpdateEquipmentAsync(equipment);
                LoadEquipment();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the equipment. The error is {ex.Message}", "OK");
            }
        }

        /// <summary>
        /// The cached register is shown first, then the fetched one; a failed fetch (offline)
        /// leaves the cached one.
        /// </summary>
        void LoadEquipment()
        {
            var cache = BlobCache.LocalMachine;
            cache.GetAndFetchLatest("equipment", ZendeRexDataStore.GetRemoteEquipmentAsync, offset => DateTimeOffset.Now - offset > TimeSpan.Zero)
                .Subscribe(equipment =>
                {
                    if (equipment == null)
                    {
                        cache.Invalidate("equipment");
                        return;
                    }
                    LocalRepository.EquipmentList = new ObservableCollection<Equipment>(equipment);
                    OnPropertyChanged(nameof(EquipmentList));
                }, ex => { });
        }
    }
}
