/*
 * Lists mass inventory movements from a shared view model, loading them when the page is built and
 * again on pull-to-refresh or cancel. Tapping a row opens the detail page modally with its false
 * flag, and Add opens it with a fresh detail view model and true. The detail page reports back
 * through MessagingCenter, and this page passes save messages to create and update messages to
 * update on the same view model.
 */
using TorsaTo.ViewModels;
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MassInventoryMovementListPage : ContentPage
    {
        /// <summary>
        /// Holds the page's state, including the list data and the tapped item, and serves as the
        /// binding context.
        /// </summary>
        MassInventoryMovementViewModel viewModel;

        public MassInventoryMovementListPage()
        {
            InitializeComponent();
            // The list's bindings resolve against this view model.
            BindingContext = viewModel = new MassInventoryMovementViewModel();

            viewModel.ExecuteLoadMassInventoryMovementsCommand();

            // The subscription accepts only messages sent by a MassInventoryMovementDetailPage
            // with a detail view model payload.
            MessagingCenter.Subscribe<MassInventoryMovementDetailPage, MassInventoryMovementDetailViewModel>(this, "SaveMassInventoryMovement", async (sender, massInventoryMovementDetailViewModel) =>
            {
                await viewModel.CreateMassInventoryMovement(massInventoryMovementDetailViewModel);
            });

            MessagingCenter.Subscribe<MassInventoryMovementDetailPage, MassInventoryMovementDetailViewModel>(this, "UpdateMassInventoryMovement", async (sender, massInventoryMovementDetailViewModel) =>
            {
                await viewModel.UpdateMassInventoryMovement(massInventoryMovementDetailViewModel);
            });
        }

        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                pullToRefresh.IsRefreshing = true;
                viewModel.ExecuteLoadMassInventoryMovementsCommand();
            }
            catch (Exception e)
            {
                DisplayAlert("An error has occurred", e.Message, "OK");
            }
            finally
            {
                pullToRefresh.IsRefreshing = false;
            }
        }

        void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                // Anything that is not a detail view model becomes null, and the method stops
                // without navigating.
                viewModel.CurrentMassInventoryMovement = e.ItemData as MassInventoryMovementDetailViewModel;

                if (viewModel.CurrentMassInventoryMovement == null)
                    return;

                // The page is wrapped in a NavigationPage so the modal has its own navigation
                // stack.
                Navigation.PushModalAsync(new NavigationPage(new MassInventoryMovementDetailPage(viewModel.CurrentMassInventoryMovement, false)));
                // Clearing the selection lets the same row be tapped again.
                MassInventoryMovementListView.SelectedItem = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                await viewModel.ExecuteCancelCommand();
                // Reloads so the list reflects whatever the cancel command changed.
                viewModel.ExecuteLoadMassInventoryMovementsCommand();
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MassInventoryMovementListView.SelectedItem = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void Add_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A new, empty detail view model with true marks this as a new record.
                await Navigation.PushModalAsync(new NavigationPage(new MassInventoryMovementDetailPage(new MassInventoryMovementDetailViewModel(), true)));
            }
            catch (Exception ee)
            {
                throw new Exception(ee.Message);
            }
        }
    }
}
