using TorsaTo.Services;
using TorsaTo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardImageDetailPage : ContentPage
    {
        JobCardImageDetailViewModel viewModel;

        public JobCardImageDetailPage(JobCardImageDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            if (!ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }

            // The job card page adds or replaces the image according to the message name.
            var message = viewModel.IsNewImage ? "SaveImage" : "UpdateImage";
            MessagingCenter.Send(this, message, viewModel.JobCardImage);
            Navigation.PopModalAsync();
        }
    }
}
