/*
 * Shows the view model passed in as its binding context, runs that model's load command on
 * appearing only while its child item list is empty, and pops itself off the modal stack on
 * cancel.
 */
using System;
using TorsaTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChildItemsPage : ContentPage
    {
        ChildItemsViewModel viewModel;

        public ChildItemsPage(ChildItemsViewModel childItemViewModel)
        {
            InitializeComponent();
            BindingContext = viewModel = childItemViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Skipping a non-empty list keeps the items from reloading each time the page
            // reappears.
            if (viewModel.ChildItems.Count == 0)
            {
                viewModel.LoadChildItemsCommand.Execute(null);
            }
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }
    }
}
