using TorsaTo.Common;
using TorsaTo.ViewModels;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorsaTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        private JobCardDetailViewModel viewModel;

        /// <summary>
        /// Suppresses team-employee selection handling while the constructor wires up controls, so
        /// initial XAML selections are not treated as user edits.
        /// </summary>
        private bool IsLoading;

        public JobCardTabbedDetailPage()
        {
            IsLoading = true;
            viewModel = JobCardDetailViewModel.Instance;

            InitializeComponent();

            TeamEmployeeAutoComplete.SelectionChanged += OnSelectedTeamEmployeeChanged;
            
            LocationAutoComplete.SelectionChanged += OnSelectedLocationChanged;

            JobTypePicker.SelectedIndexChanged += OnSelectedJobTypeChanged;

            StatusPicker.SelectedIndexChanged += OnSelectedStatusChanged;

            MainTabView.SelectionChanged += (s, e) =>
            {
                viewModel.TabIndex = MainTabView.SelectedIndex;
            };
            viewModel.PropertyChanged += (s, e) =>
            {
                // AutoScrollSetter acts as a one-shot trigger: it is reset before scrolling so the
                // next true value fires again.
                if (e.PropertyName == "AutoScrollSetter" && viewModel.AutoScrollSetter)
                {
                    viewModel.AutoScrollSetter = false;
                    ValidationHeader.StartBringIntoView();
                }
            };
            IsLoading = false;
        }
        protected override void OnAppearing()
        {       
            // Removes this page's entries from the global mobile property overrides each time the
            // page appears.
            GlobalSetting.Instance.MobilePropertyOverrides = GlobalSetting.Instance.MobilePropertyOverrides
                .FindAll(m => m.ViewName != "JobCardTabbedDetailPage");
            base.OnAppearing();
            // Tab 2 needs equipment items; with none, the page falls back to tab 1 instead of
            // opening on that tab.
            if (viewModel.TabIndex == 2 && viewModel.EquipmentItems.Count == 0)
            {
                viewModel.TabIndex = 1;
            }
            Common.NavigationCommandHelper.SetCanNavigate(false);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.ClearAutocompleteEmployee();
            // Any tab at or past 2 is stored as 2 when equipment exists, so the page reopens on
            // the equipment tab.
            if (viewModel.EquipmentItems.Count > 0 && MainTabView.SelectedIndex >= 2)
            {
                viewModel.TabIndex = 2;
            }
            else
            {
                viewModel.TabIndex = MainTabView.SelectedIndex;
            }
        }
        public void OnSelectedTeamEmployeeChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            if (!IsLoading)
            {
                if (eventArgs.AddedItems != null)
                {
                    // AddedItems and RemovedItems are passed as their ToString() text, not as item
                    // objects.
                    viewModel.AddSelectedTeamEmployee(eventArgs.AddedItems.ToString());
                }
            
                if (eventArgs.RemovedItems != null)
                {
                    viewModel.RemoveSelectedTeamEmployee(eventArgs.RemovedItems.ToString());
                }
                // Runs after both additions and removals, even when neither list was set.
                viewModel.UpdateAssignedToPersistent();
            }

        }
        public void OnSelectedLocationChanged(object sender, System.EventArgs eventArgs)
        {
            viewModel.GetSelectedLocation(LocationAutoComplete.SelectedItem?.ToString());
        }
        public void OnSelectedJobTypeChanged(object sender, System.EventArgs eventArgs)
        {
            // SelectedItem is dereferenced without a null check, so a cleared picker selection
            // throws here.
            viewModel.GetSelectedJobType(JobTypePicker.SelectedItem.ToString());
        }
        public void OnSelectedStatusChanged(object sender, System.EventArgs eventArgs)
        {
            viewModel.GetSelectedStatus(StatusPicker.SelectedItem.ToString());
        }
        public void OnBookedTimeChanged(object sender, System.EventArgs eventArgs)
        {
        }
        public void OnBookedTimeEndChanged(object sender, System.EventArgs eventArgs)
        {
        }
        public void Navigate_Clicked(object sender, System.EventArgs eventArgs)
        {
            if (viewModel != null)
            {
                viewModel.Navigate();
            }
        }
    }
}
