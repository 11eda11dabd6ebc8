/*
 * Captures a signature in an image editor shown as a modal page and hands it to listeners.
 * Save_Clicked renders the editor to a 320×240 JPEG, and ImageSavingEvent stores that stream and
 * its bytes on the view model. If the form validates, the handler sends "SaveSignature" or
 * "UpdateSignature" with the job card signature and closes the page.
 */
using TorsaTo.Models;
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
    public partial class JobCardSignatureDetailPage : ContentPage
    {
        private bool isMainSave;
        private JobCardSignatureDetailViewModel viewModel;
        public JobCardSignatureDetailPage(JobCardSignatureDetailViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            FileImage.SetToolbarItemVisibility("save,text,shape,transform", false);
            // Only the editor opened for an existing view model is set to freehand drawing.
            FileImage.AddShape(ShapeType.Path, null);
        }
        public JobCardSignatureDetailPage()
        {
            InitializeComponent();
            // This constructor passes null to the view model and adds no drawing shape.
            viewModel = new JobCardSignatureDetailViewModel(null);
            BindingContext = viewModel;
            FileImage.SetToolbarItemVisibility("save,text,shape,transform", false);
        }
        public void Cancel_Clicked(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }
        public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            FileImage.Save(".jpg", new Size(320, 240));

        }
        private void ImageSavingEvent(object sender, ImageSavingEventArgs args)
        {
            // Cancelling stops the editor's own save, so the stream is used only here.
            args.Cancel = true;
            viewModel.ImageStream = ImageSource.FromStream(() => { return args.Stream; });
            viewModel.Image = GetImageStreamAsBytes(args.Stream);
            // If validation fails, the page stays open, but the image is already stored on the
            // view model.
            if (!Services.ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }
            var message = viewModel.IsNewSignature ? "SaveSignature" : "UpdateSignature";
            MessagingCenter.Send(this, message, viewModel.JobCardSignature);
            Navigation.PopModalAsync();


        }
        internal static byte[] GetImageStreamAsBytes(Stream input)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {

                // This rewinds the stream so the whole image is copied whatever its position. The
                // stream must support seeking.
                input.Seek(0, SeekOrigin.Begin);
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();

            }
        }

    }

}
