/*
 * Runs a modal page for editing one mass inventory movement item, bound to an item detail view
 * model. Save validates the form, publishes the view model through MessagingCenter under
 * "SaveItem" for a new item or "UpdateItem" otherwise, then closes the modal; Cancel closes it
 * without publishing. Choosing an autocomplete entry asks the view model to load the matching
 * item.
 */
using AutoMapper;
using TorsaTo.Services;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class MassInventoryMovementItemDetailPage : ContentPage
    {
        /// <summary>
        /// Also serves as BindingContext, so the handlers read the same state the form edits.
        /// </summary>
        MassInventoryMovementItemDetailViewModel viewModel;

        public MassInventoryMovementItemDetailPage(IMapper mapper, MassInventoryMovementItemDetailViewModel viewModel)
        {
            try
            {
                InitializeComponent();
                this.viewModel = viewModel;
                BindingContext = this.viewModel;
            }
            catch (Exception exception)
            {
                var e = new Exception(exception.Message);
            }
        }

        public MassInventoryMovementItemDetailPage(MassInventoryMovementDetailViewModel MassInventoryMovementDetailViewModel)
        {
            try
            {
                InitializeComponent();
               viewModel = new MassInventoryMovementItemDetailViewModel();
                
                BindingContext = viewModel;
               
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        #region Click Event

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // On a failed check the page stays open and nothing is sent.
            if (!ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }

            // Subscribers must use these keys with this page type as sender.
            string messageCenterKey = viewModel.IsNewItem ? "SaveItem" : "UpdateItem";
            {
                MessagingCenter.Send(this, messageCenterKey, viewModel);
            }
            Navigation.PopModalAsync();
        }

        #endregion

        #region value changed event
        public void OnSelectionChanged(object sender, EventArgs eventArgs)
        {
            // Yields -1 when the text is null or lacks the separator.
            var separatorIndex = autoComplete.Text?.IndexOf("-:-") ?? -1;
            if (separatorIndex > 0)
            {
                // Assumes one space before the separator: "ABC -:- Widget" has index 4, giving
                // "ABC".
                var text = autoComplete.Text.Substring(0, separatorIndex - 1);
                viewModel.GetSelectedItem(text);
            }
        }

        public void OnSelectedLocationChanged(object sender, EventArgs eventArgs)
        {
           
        }
        #endregion

    }
}
