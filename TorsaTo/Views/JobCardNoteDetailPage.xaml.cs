/*
 * A modal page for editing a job card note, bound to its view model. Save validates the form,
 * broadcasts the note through MessagingCenter and closes the page, while cancel only closes it.
 */
using TorsaTo.ViewModels;
using TorsaTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardNoteDetailPage : ContentPage
    {
        JobCardNoteDetailViewModel viewModel;

        public JobCardNoteDetailPage(JobCardNoteDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;
        }

        public JobCardNoteDetailPage()
        {
            InitializeComponent();

			viewModel = new JobCardNoteDetailViewModel(null);
			BindingContext = viewModel;
		}

		public void Cancel_Clicked(object sender, EventArgs eventArgs)
		{
			Navigation.PopModalAsync();
		}

		public void Save_Clicked(object sender, EventArgs eventArgs)
        {
            // An invalid form returns early, so the page stays open and nothing is sent.
            if (!ValidationHelper.IsFormValid(viewModel, this))
            {
                return;
            }

            // Subscribers tell a new note from an edited one by this message name.
            string message = viewModel.IsNewNote ? "SaveNote" : "UpdateNote";
            // The sender is this page, so subscribers must register with JobCardNoteDetailPage as
            // the sender type.
            MessagingCenter.Send(this, message, viewModel.JobCardNote);
            Navigation.PopModalAsync();
        }
    }
}
