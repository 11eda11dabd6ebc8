using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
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
        /// list is announced again in case the store has replaced it since the page bound it.
        /// </summary>
        async Task CreateEquipment(Equipment equipment)
        {
            try
            {
                await ZendeRexDataStore.CreateEquipmentAsync(equipment);
                OnPropertyChanged(nameof(EquipmentList));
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
                OnPropertyChanged(nameof(EquipmentList));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Error", $"An error has occurred while updating the equipment. The error is {ex.Message}", "OK");
            }
        }
    }
}
