/*
 * Shows a checklist's items as editable fields under a status picker, then on save writes each
 * field back into its item and broadcasts the checklist. The constructor builds the layout and
 * gives each switch or editor its item as BindingContext. Save_Clicked later reads that item back
 * by walking stackLayout's children in display order. Status changes reach the view model through
 * OnSelectedStatusChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaTo.ViewModels;
using TorsaTo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorsaTo.Models;

namespace TorsaTo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardChecklistDetailPage : ContentPage {
        ScrollView mainLayout;
        StackLayout stackLayout;

        JobCardChecklistDetailViewModel viewModel;

        /// <summary>
        /// Builds a status picker and one field per checklist item, grouped and in order: a switch
        /// for a yes/no item (data type 1), a text editor for any other.
        /// </summary>
        public JobCardChecklistDetailPage(JobCardChecklistDetailViewModel viewModel)
        {
            InitializeComponent();

            this.viewModel = viewModel;
            BindingContext = this.viewModel;

            var statusPicker = new Picker { Title = "Status" };
            statusPicker.SetBinding(Picker.ItemsSourceProperty, "StatusDescriptionList");
            statusPicker.SetBinding(Picker.SelectedItemProperty, "StatusDescription");
            stackLayout = new StackLayout { Padding = 10, Children = { statusPicker } };

            // Sorting before grouping matters because GroupBy keeps first-appearance order. Items
            // with GroupOrder 2 in "B" and 1 in "A" therefore put group "A" first, each sorted by
            // Order. Items sharing a GroupName merge into one group even if their GroupOrder
            // differs.
            foreach (var group in viewModel.JobCardChecklistItems.OrderBy(i => i.GroupOrder).ThenBy(i => i.Order).GroupBy(i => i.GroupName))
            {
                if (!string.IsNullOrEmpty(group.Key))
                    stackLayout.Children.Add(new Label { Text = group.Key, FontAttributes = FontAttributes.Bold });

                foreach (var item in group)
                {
                    stackLayout.Children.Add(new Label { Text = string.IsNullOrEmpty(item.Units) ? item.Label : $"{item.Label} ({item.Units})" });
                    // A switch starts on only when Value parses as a boolean true, such as "True"
                    // or "true". A null, empty or other value leaves it off.
                    View field = item.DataType == 1
                        ? new Switch { IsToggled = bool.TryParse(item.Value, out var on) && on }
                        : (View)new Editor { Text = item.Value, AutoSize = EditorAutoSizeOption.TextChanges };
                    // Overrides the page's view model as this field's context, so Save_Clicked can
                    // recover the item from the field itself.
                    field.BindingContext = item;
                    stackLayout.Children.Add(field);
                }
            }

            scrollView.Content = stackLayout;
            // Attached last, so filling the picker does not count as a choice.
            statusPicker.SelectedIndexChanged += OnSelectedStatusChanged;
        }

        public void OnSelectedStatusChanged(object sender, EventArgs eventArgs) {
            // The view model receives the chosen description as a string, not an index.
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

                // Exact type checks skip the labels and the picker. Items are collected in display
                // order, not their original list order.
                foreach (var view in stackLayout.Children) {
                    if (view.GetType() == typeof(Editor)) {
                        Editor editor = (Editor)view;
                        JobCardChecklistItem jobCardChecklistItem = (JobCardChecklistItem)editor.BindingContext;
                        jobCardChecklistItem.Value = editor.Text;
                        jobCardChecklistItems.Add(jobCardChecklistItem);
                    }
                    else if (view.GetType() == typeof(Switch)) {
                        JobCardChecklistItem jobCardChecklistItem = (JobCardChecklistItem)view.BindingContext;
                        // Stores "True" or "False", which the constructor's bool.TryParse reads
                        // back to the same state.
                        jobCardChecklistItem.Value = ((Switch)view).IsToggled.ToString();
                        jobCardChecklistItems.Add(jobCardChecklistItem);
                    }
                }

                viewModel.JobCardChecklistItems = jobCardChecklistItems;
                // The message name depends on IsNewItem. The payload is the view model's
                // JobCardChecklist rather than the item list built above.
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
