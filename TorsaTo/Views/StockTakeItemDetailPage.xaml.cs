/*
 * Modal page for editing one stock-take item: it binds a StockTakeItemDetailViewModel, validates
 * and broadcasts it through MessagingCenter on save, and closes itself on save or cancel. Picking
 * an autocomplete entry takes the stock code before the "-:-" separator and asks the view model to
 * load that item.
 */
using AutoMapper;

using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.ViewModels;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockTakeItemDetailPage : ContentPage
    {
        /// <summary>
        /// Also the BindingContext, so the XAML bindings and the saved message share this one
        /// instance.
        /// </summary>
        private StockTakeItemDetailViewModel viewModel;

        public StockTakeItemDetailPage(IMapper mapper, StockTakeItemDetailViewModel viewModel){
            try

            {
                this.InitializeComponent();
                this.viewModel = viewModel;
                BindingContext = viewModel;
            }
            catch (Exception ex)
            {
                var err = new System.Exception(ex.Message);
            }
        }
        public StockTakeItemDetailPage(StockTakeDetailViewModel stockTakeDetailViewModel)
        {
            try

            {
                this.InitializeComponent();
                viewModel = new StockTakeItemDetailViewModel();
                BindingContext = viewModel;
            }
            catch (Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            this.Navigation.PopModalAsync();
        }
        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // An invalid form leaves the page open and sends nothing.
            if (!ValidationHelper.IsFormValid(viewModel, this))
                return;

            // The message name tells subscribers whether to add or replace the item.
            var action = viewModel.IsNewItem ? "SaveItem" : "UpdateItem";
            MessagingCenter.Send(this, action, viewModel);
            this.Navigation.PopModalAsync();
        }
        public async void ViewChildItem_Clicked(object sender, EventArgs eventArgs)
        {

        }

        public void OnSelectionChanged(object sender, EventArgs eventArgs)
        {
            if (autoComplete.Text == null)
                return;
            var separatorIndex = autoComplete.Text.IndexOf("-:-");
            // -1 (no separator) and 0 (empty code) both stop here.
            if (separatorIndex < 1)
                return;
            // Also drops the character just before the separator: for "ABC -:- Widget" the index
            // is 4 and the code is "ABC".
            var stockCode = autoComplete.Text.Substring(0, separatorIndex - 1);
            viewModel.GetSelectedItem(stockCode);
        }
        public void OnSelectedLocationChanged(object sender, EventArgs eventArgs)
        {
        }

    }
}
