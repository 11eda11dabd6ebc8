using TorsaTo.Services;
using TorsaTo.ViewModels;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.IO;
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
            FileImage.SetToolbarItemVisibility("save", false);
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Saves through the editor, whose ImageSaving handler stores the picture and sends it.
        /// </summary>
        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            FileImage.Save(".jpg", new Size(640, 480));
        }

        private void ImageSavingEvent(object sender, ImageSavingEventArgs args)
        {
            // As on the signature page, the editor's own save is cancelled and the picture is
            // taken from args.Stream.
            args.Cancel = true;
            var image = JobCardSignatureDetailPage.GetImageStreamAsBytes(args.Stream);
            viewModel.Image = image;
            viewModel.ImageStream = ImageSource.FromStream(() => new MemoryStream(image));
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
