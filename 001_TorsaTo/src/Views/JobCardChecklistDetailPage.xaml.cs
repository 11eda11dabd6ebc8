using System;
using System.Collections.Generic;
using TorsaTo.ViewModels;
using TorsaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorsaTo.Models;

namespace TorsaTo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardChecklistDetailPage : ContentPage {
        /// <summary>
        /// Declared here and never assigned in the code shown; the page's content is the ScrollView
        /// named in the XAML.
        /// </summary>
        ScrollView mainLayout;
        /// <summary>
        /// Save reads its children to collect the answers, so it must be filled with one Editor or
        /// Switch per checklist item, each with that item as its BindingContext.
        /// </summary>
        StackLayout stackLayout;

        JobCardChecklistDetailViewModel viewModel;

        public void OnSelectedStatusChanged(object sender, EventArgs eventArgs) {
            viewModel.GetSelectedStatus(((Picker)sender).SelectedItem.ToString());
        }

        public void Cancel_Clicked(object sender, EventArgs eventArgs) {
            Navigation.PopModalAsync();
        }

        public void Save_Clicked(object sender, EventArgs eventArgs) {
            try {
                if (!Validate())
                    return;

                List<JobCardChecklistItem> jobCardChecklistItems = new List<JobCardChecklistItem>();

                foreach (var view in stackLayout.Children) {
                    // Exact type match: a subclass of Editor or Switch is skipped and its item is
                    // not saved.
                    if (view.GetType() == typeof(Editor)) {
                        Editor editor = (Editor)view;
                        JobCardChecklistItem jobCardChecklistItem = (JobCardChecklistItem)editor.BindingContext;
                        jobCardChecklistItem.Value = editor.Text;
                        jobCardChecklistItems.Add(jobCardChecklistItem);
                    }
                    else if (view.GetType() == typeof(Switch)) {
                        JobCardChecklistItem jobCardChecklistItem = (JobCardChecklistItem)view.BindingContext;
                        // Switch answers are stored as the text of the bool, "True" or "False".
                        jobCardChecklistItem.Value = ((Switch)view).IsToggled.ToString();
                        jobCardChecklistItems.Add(jobCardChecklistItem);
                    }
                }

                viewModel.JobCardChecklistItems = jobCardChecklistItems;
                // Subscribers tell add from update by this message name, so both strings must
                // match theirs.
                var message = viewModel.IsNewItem ? $"SaveJobCardChecklist" : $"UpdateJobCardChecklist";
                MessagingCenter.Send(this, message, viewModel.JobCardChecklist);
                Navigation.PopModalAsync();
            }
            catch (Exception) {
                throw;
            }
        }

        private bool Validate() {
            return true;
        }
    }
}
