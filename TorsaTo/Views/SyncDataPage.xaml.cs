/*
 * Page with two actions on one SyncDataViewModel: syncing, allowed only while the device reports a
 * connection, and deleting the local cache after the user confirms.
 */
using TorsaTo.Services;
using TorsaTo.ViewModels;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncDataPage : ContentPage
    {
        public SyncDataPage()
        {
            InitializeComponent();
            // Setting the binding context and the field in one statement makes the bindings and
            // the click handlers share the same view model instance.
            BindingContext = syncDataViewModel = new SyncDataViewModel();
        }

        private async void OnSyncButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    await syncDataViewModel.SyncData();
                }
                else
                {
                    await DisplayAlert("No Connection", "You cannot sync data while offline. Please check that your device is not in flight mode and that you have connectivity", "OK");
                }
            }
            catch (Exception)
            {

                // The rethrow keeps the original stack trace, and from this async void handler it
                // surfaces on the UI synchronization context.
                throw;
            }
        }

        private async void OnDeleteCacheButtonClicked(object sender, EventArgs e)
        {
            try
            {
                var deleteCacheConfirm = await DisplayAlert("Confirmation", "Would you like to delete any unsynchronised data on this device, this cannot be undone", "OK", "Cancel");
                if (deleteCacheConfirm)
                {
                    await syncDataViewModel.DeleteCacheAsync();
                }
            }
            catch (Exception exception)
            {
                // A failed delete is reported to App Center and not rethrown, so the page stays
                // open.
                Crashes.TrackError(exception);
            }
        }

        SyncDataViewModel syncDataViewModel;
	}
}
