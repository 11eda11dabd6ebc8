/*
 * Lists stock takes and lets the user act on one of them. Tapping a row stores it as the view
 * model's CurrentStockTake and opens a popup; its Finish, View and Cancel buttons all act on that
 * stored item. New and existing stock takes are edited in a modal StockTakeDetailPage, which sends
 * "SaveStockTake" or "UpdateStockTake" messages back to this page. The page passes those messages
 * on to the view model as create or update calls.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using TorsaTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockTakeListPage : ContentPage
    {
        /// <summary>
        /// Shared by every handler; CurrentStockTake on it carries the tapped row from
        /// OnItemSelected to the popup buttons.
        /// </summary>
        private StockTakeViewModel viewModel;
        public StockTakeListPage()
        {
            InitializeComponent();

            // The popup shows only its own content, with neither header nor footer.
            popupLayout.PopupView.ShowFooter = false;
            popupLayout.PopupView.ShowHeader = false;
            popupLayout.Closed += PopupLayout_Closed;

            // The field and BindingContext hold the same instance, so XAML bindings and
            // code-behind handlers see the same list and current item.
            BindingContext = viewModel = new StockTakeViewModel();

            viewModel.ExecuteLoadStockTakesCommand();

            // Subscriptions match only messages sent by a StockTakeDetailPage with this exact
            // name; the payload is the detail view model edited on that page.
            MessagingCenter.Subscribe<StockTakeDetailPage, StockTakeDetailViewModel>(this, "SaveStockTake", async (sender, stockTakeDetailViewModel) =>
            {
                await viewModel.CreateStockTake(stockTakeDetailViewModel);
            });

            MessagingCenter.Subscribe<StockTakeDetailPage, StockTakeDetailViewModel>(this, "UpdateStockTake", async (sender, stockTakeDetailViewModel) =>
            {
                await viewModel.UpdateStockTake(stockTakeDetailViewModel);
            });
        }

        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            try
            {
                // The finally block clears the refresh indicator even after the error alert is
                // shown.
                pullToRefresh.IsRefreshing = true;
                viewModel.ExecuteLoadStockTakesCommand();
            }
            catch (Exception Ex)
            {
                DisplayAlert("An error has occurred", Ex.Message, "OK");
            }
            finally
            {
                pullToRefresh.IsRefreshing = false;
            }
        }

        private void OnItemSelected(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs args)
        {
            try
            {
                // The "as" cast gives null for row data of any other type, and the method then
                // returns without opening the popup.
                viewModel.CurrentStockTake = args.ItemData as StockTakeDetailViewModel;
                if (viewModel.CurrentStockTake == null)
                    return;
                popupLayout.Show(false);
                // Clears the highlighted row; PopupLayout_Closed clears it again when the popup
                // closes.
                StockTakeListView.SelectedItem = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void Finish_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The popup closes only after the completion is awaited; if that call throws, the
                // popup stays open.
                await viewModel.CompleteStockTake(viewModel.CurrentStockTake);
                popupLayout.IsOpen = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async void View_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (viewModel.CurrentStockTake == null)
                    return;

                // False marks an existing stock take, unlike the true passed for a new one in
                // AddStockTake_Clicked.
                await Navigation.PushModalAsync(new NavigationPage(new StockTakeDetailPage(viewModel.CurrentStockTake, false)));
                StockTakeListView.SelectedItem = null;
                popupLayout.IsOpen = false;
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
                // The list is reloaded only after the cancel call has finished.
                viewModel.ExecuteLoadStockTakesCommand();
                popupLayout.IsOpen = false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void PopupLayout_Closed(object sender, EventArgs e)
        {
            StockTakeListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void AddStockTake_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A new, empty detail view model is passed with true, so the detail page gets a
                // new stock take.
                await Navigation.PushModalAsync(new NavigationPage(new StockTakeDetailPage(new StockTakeDetailViewModel(), true)));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
