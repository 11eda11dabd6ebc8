/*
 * Drives the tabbed job card editor page. The constructors build the row templates, subscribe to
 * messages from the child detail pages, bind the page to a JobCardDetailViewModel and hook up the
 * selectors, then lock or hide parts of the form depending on whether the card is new. Add buttons
 * and list row taps open child detail pages modally; those pages report back through
 * MessagingCenter, and each handler here passes the entity to the view model and sometimes rebinds
 * lists. The view model is the one piece of state shared by every handler. Save validates and
 * broadcasts the card, and Save, Cancel and the back button each remove every subscription before
 * the page closes.
 */
using TorsaTo.Models;
using TorsaTo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorsaTo.Services;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.PopupLayout;
using AutoMapper;
using Syncfusion.XForms.TabView;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using SelectionChangedEventArgs = Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs;

namespace TorsaTo.Views
{
    using System.Collections.Generic;
    using System.ComponentModel;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobCardTabbedDetailPage : ContentPage
    {
        /// <summary>
        /// The single view model that every handler reads and writes. A constructor sets it once,
        /// and it is also the page's BindingContext, so XAML bindings and code work on the same
        /// instance.
        /// </summary>
        JobCardDetailViewModel viewModel;
        /// <summary>
        /// True only while a constructor attaches the selection handlers. Only
        /// OnSelectedTeamEmployeeChanged reads it, and it ignores events raised during that window.
        /// </summary>
        bool IsLoading = false;

        public JobCardTabbedDetailPage(JobCardDetailViewModel viewModel, bool IsNew)
        {
            try
            {
                // Must come first: the named controls used by every line below exist only after
                // InitializeComponent has run.
                InitializeComponent();

                // The templates are assigned before the binding context is set, so the lists build
                // their rows with them from the first bind.
                SetItemTemplates();

                // Subscriptions are made once per page instance, here in the constructor;
                // UnsubscribeAll is their counterpart and must stay in step with it.
                SubscribeAll();

                this.viewModel = viewModel;

                BindingContext = this.viewModel;

                // The raised flag covers the handler wiring below. It drops back to false before
                // the constructor returns, so later user selections are handled normally.
                this.IsLoading = true;

                TeamEmployeeAutoComplete.SelectionChanged += OnSelectedTeamEmployeeChanged;

                LocationAutoComplete.SelectionChanged += OnSelectedLocationChanged;

                JobTypePicker.SelectedIndexChanged += OnSelectedJobTypeChanged;

                StatusPicker.SelectedIndexChanged += OnSelectedStatusChanged;

                // Switching tabs rebinds every list, so rows added or changed by child pages show
                // up on the tab just opened.
                MainTabView.SelectionChanged += (s, e) =>
                {
                    ResetItemSource();
                };

                this.IsLoading = false;

                

                // A new card can pick its client, and the equipment, items, notes, images,
                // checklists, signatures and time log tabs stay hidden until the page is opened
                // for an existing card.
                if (IsNew)
                {
                    ClientAutoComplete.IsEnabled = true;
                    EquipmentTab.IsVisible = false;
                    ItemsTab.IsVisible = false;
                    NotesTab.IsVisible = false;
                    ImagesTab.IsVisible = false;
                    ChecklistsTab.IsVisible = false;
                    SignaturesTab.IsVisible = false;
                    TimeLogsTab.IsVisible = false;
                }
                else
                {
                    // An existing card keeps its client and its booked start and end date and time
                    // fixed; only other fields stay editable.
                    ClientAutoComplete.IsEnabled = false;
                    BookedDate.IsEnabled = false;
                    BookedTime.IsEnabled = false;
                    BookedDateEnd.IsEnabled = false;
                    BookedTimeEnd.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Builds the page without a supplied model. Unlike the constructor above, it takes no
        /// IsNew flag, so neither the new-card nor the existing-card layout rules run, and all tabs
        /// and fields keep their XAML state.
        /// </summary>
        public JobCardTabbedDetailPage()
        {
            try
            {
                InitializeComponent();

                SetItemTemplates();

                SubscribeAll();

                // The model is built from a null argument here rather than from a stored job card.
                this.viewModel = new JobCardDetailViewModel(null);

                BindingContext = this.viewModel;

                this.IsLoading = true;

                TeamEmployeeAutoComplete.SelectionChanged += OnSelectedTeamEmployeeChanged;

                LocationAutoComplete.SelectionChanged += OnSelectedLocationChanged;

                JobTypePicker.SelectedIndexChanged += OnSelectedJobTypeChanged;

                StatusPicker.SelectedIndexChanged += OnSelectedStatusChanged;

                MainTabView.SelectionChanged += (s, e) =>
                {
                    ResetItemSource();
                };

                this.IsLoading = false;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Workorder detail: the job card whose Oid is the given id, opened as View Job opens it.
        /// </summary>
        #region Constructor

        public JobCardTabbedDetailPage(string workOrderId)
            : this(new JobCardDetailViewModel(LocalRepository.JobCardList.FirstOrDefault(j => j.Oid.ToString() == workOrderId)), false)
        {
        }
        #endregion

        public async void AddNote_Clicked(object sender, System.EventArgs eventArgs)
        {
            // Opens the note page modally inside a NavigationPage, so the child page gets its own
            // navigation bar. The note model is built from the current card.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardNoteDetailPage(new JobCardNoteDetailViewModel(viewModel.JobCard))));
        }
        public async void AddItem_Clicked(object sender, System.EventArgs eventArgs)
        {
            // Unlike the other add buttons, the item page gets the whole view model rather than
            // only the card.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardItemDetailPage(new JobCardItemDetailViewModel(viewModel))));
        }
        public async void AddSignature_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardSignatureDetailPage(new JobCardSignatureDetailViewModel(viewModel.JobCard))));
        }
        public async void AddEquipment_Clicked(object sender, System.EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new NavigationPage(new JobCardEquipmentDetailPage(new JobCardEquipmentDetailViewModel(viewModel.JobCard))));
        }
        /// <summary>
        /// Unsubscribing before closing matches Save_Clicked so no handlers are left behind. A new
        /// card that is not saved leaves none of its pending assignments behind.
        /// </summary>
        public void Cancel_Clicked(object sender, System.EventArgs eventArgs)
        {
            if (viewModel.IsNewJobCard)
            {
                // ToList takes a snapshot first, because removing from JobCardTeamEmployeeList
                // while still enumerating a Where over it would throw InvalidOperationException.
                // Only entries whose JobCard equals this card's Oid are removed.
                foreach (var teamEmployee in LocalRepository.JobCardTeamEmployeeList.Where(t => t.JobCard == viewModel.JobCard.Oid).ToList())
                {
                    LocalRepository.JobCardTeamEmployeeList.Remove(teamEmployee);
                }
            }
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }
        public void Save_Clicked(object sender, System.EventArgs eventArgs)
        {

            // Booked start and end values are calculated before any validation, so both the checks
            // and the broadcast card see the calculated values.
            viewModel.CalculateBookedTime();

            viewModel.CalculateBookedTimeEnd();

            // Runs before validation, so it happens even when the save is then rejected.
            viewModel.CheckJobCardIsAssignedToCurrentUser();

            // Checklist completeness is checked first. When it fails, the header message is shown
            // and the general form check does not run.
            if (!viewModel.ValidateChecklists())
            {
                ValidationHelper.ShowValidationHeader(this, "Please complete all checklists before saving");
                return;
            }

            if (!ValidationHelper.IsFormValid(viewModel, this)) { 
                return; 
            }

            // New cards go out as SaveJobCard and existing ones as UpdateJobCard. Whichever
            // listener subscribed to that message name with this page type as sender receives the
            // JobCard.
            var saveMethod = viewModel.IsNewJobCard ? "SaveJobCard" : "UpdateJobCard";

            MessagingCenter.Send(this, saveMethod, viewModel.JobCard);


            // Reached only after both checks pass. A rejected save leaves the page open with its
            // subscriptions in place.
            UnsubscribeAll();
            Navigation.PopModalAsync();
        }

        private async void OnJobCardNoteSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardNote;
            // Clearing SelectedItem below raises this event again with a null item; this check
            // makes that second call do nothing.
            if (item == null)
                return;

            // Tapping an existing note opens it for editing, with a model built from the note
            // itself rather than from the card.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardNoteDetailPage(new JobCardNoteDetailViewModel(item))));

            // Manually deselect item.
            JobCardNotesListView.SelectedItem = null;
        }

        private async void OnJobCardChecklistSelected(object sender, SelectedItemChangedEventArgs args)
        {

            try
            {
                var item = args.SelectedItem as JobCardChecklist;
                // The same null check as the other row handlers stops the deselection below from
                // reopening the page.
                if (item == null)
                    return;

                await Navigation.PushModalAsync(new NavigationPage(new JobCardChecklistDetailPage(new JobCardChecklistDetailViewModel(item))));

                // Manually deselect item.
                JobCardChecklistsListView.SelectedItem = null;
            }
            catch (Exception)
            {

                throw;
            }
        }

        private async void OnJobCardItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardItem;
            if (item == null)
                return;

            // The item page gets both the view model and the tapped item, matching how
            // AddItem_Clicked passes the view model.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardItemDetailPage(new JobCardItemDetailViewModel(viewModel, item))));

            // Manually deselect item.
            JobCardItemsListView.SelectedItem = null;
        }

        private async void OnJobCardImageSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardImage;
            if (item == null)
                return;

            await Navigation.PushModalAsync(new NavigationPage(new JobCardImageDetailPage(new JobCardImageDetailViewModel(item))));

            // Manually deselect item.
            JobCardImagesListView.SelectedItem = null;
        }

        private async void OnJobCardSignatureSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardSignature;
            if (item == null)
                return;

            // Signatures are opened from the tapped row alone, with no reference to the card.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardSignatureDetailPage(new JobCardSignatureDetailViewModel(item))));

            // Manually deselect item.
            JobCardSignaturesListView.SelectedItem = null;
        }

        private async void OnJobCardEquipmentSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as JobCardEquipment;
            if (item == null)
                return;

            // Equipment editing needs the card as well as the tapped row, unlike notes, images and
            // signatures.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardEquipmentDetailPage(new JobCardEquipmentDetailViewModel(item, viewModel.JobCard))));

            // Manually deselect item.
            JobCardEquipmentListView.SelectedItem = null;
        }

        private async void AddImage_Clicked(object sender, System.EventArgs eventArgs)
        {
            // New images are created against the current card, in the same way as notes and
            // signatures.
            await Navigation.PushModalAsync(new NavigationPage(new JobCardImageDetailPage(new JobCardImageDetailViewModel(viewModel.JobCard))));
        }

        void OnSelectedTabChanged(object sender, SelectedItemChangedEventArgs args)
        {
            // Rebinds the lists in the same way a tab switch does.
            ResetItemSource();
        }

        void ResetItemSource()
        {
            // Setting null first is needed: assigning the same collection instance again raises no
            // property change, so the ListView would not rebuild its rows. Only notes, items,
            // equipment, checklists and time logs are rebound here.
            JobCardNotesListView.ItemsSource = null;
            JobCardNotesListView.ItemsSource = viewModel.JobCardNotes;


            JobCardItemsListView.ItemsSource = null;
            JobCardItemsListView.ItemsSource = viewModel.JobCardItems;


            JobCardEquipmentListView.ItemsSource = null;
            JobCardEquipmentListView.ItemsSource = viewModel.JobCardEquipment;

            JobCardChecklistsListView.ItemsSource = null;
            JobCardChecklistsListView.ItemsSource = viewModel.JobCardChecklists;

            JobCardTimeLogListView.ItemsSource = null;
            JobCardTimeLogListView.ItemsSource = viewModel.JobCardTimeLogs;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Lists are rebound each time the page shows, which picks up changes made while a
            // child page was on top.
            ResetItemSource();

            //set Mobile Property Overrides
            var overrides = viewModel.MobilePropertyOverrideList.Where(m => m.ViewName == "JobCardTabbedDetailPage").ToList();

            // Each override names a control by its x:Name. An override with an empty name, or with
            // a name no control has, is skipped.
            foreach (var o in overrides)
            {
                if (!string.IsNullOrEmpty(o.PropertyName))
                {
                    var control = this.FindByName(o.PropertyName);

                    if(control != null) { 
                        // The exact-type test matches Picker only, not subclasses, so any other
                        // control named by an override is left unchanged.
                        if(control.GetType() == typeof(Picker)) { 
                            var pickerControl = (Picker)control; 
                            // A null Disable enables the picker, true disables it and false
                            // enables it. A non-empty Caption then replaces the picker title, and
                            // an empty one keeps the current title.
                            pickerControl.IsEnabled = o.Disable.HasValue ? !o.Disable.Value : true;
                            if (!string.IsNullOrEmpty(o.Caption))
                            {
                                pickerControl.Title = o.Caption;
                            }
                        }
                    }
                }
            }
        }

        private void SubscribeAll()
        {

            // Each subscription is keyed by sender type, argument type and message name, with this
            // page as subscriber. UnsubscribeAll must use the same three values to remove it.
            MessagingCenter.Subscribe<JobCardNoteDetailPage, JobCardNote>(this, "UpdateNote", async (sender, jobCardNote) =>
            {
                // Edits only update the view model. No list is rebound in this handler, so the
                // change shows on the next rebind.
                await viewModel.UpdateJobCardNote(jobCardNote);
            });
            MessagingCenter.Subscribe<JobCardNoteDetailPage, JobCardNote>(this, "SaveNote", async (sender, jobCardNote) =>
            {
                await viewModel.CreateJobCardNote(jobCardNote);
            });

            MessagingCenter.Subscribe<JobCardItemDetailPage, JobCardItem>(this, "UpdateItem", async (sender, jobCardItem) =>
            {
                await viewModel.UpdateJobCardItem(jobCardItem);
            });
            MessagingCenter.Subscribe<JobCardItemDetailPage, JobCardItem>(this, "SaveItem", async (sender, jobCardItem) =>
            {
                await viewModel.CreateJobCardItem(jobCardItem);
                // Deleting signatures first may finish after this page reappeared, so the lists
                // are rebound once the item is stored.
                ResetItemSource();
            });

            MessagingCenter.Subscribe<JobCardImageDetailPage, JobCardImage>(this, "UpdateImage", async (sender, jobCardImage) =>
            {
                await viewModel.UpdateJobCardImage(jobCardImage);
            });
            MessagingCenter.Subscribe<JobCardImageDetailPage, JobCardImage>(this, "SaveImage", async (sender, jobCardImage) =>
            {
                await viewModel.CreateJobCardImage(jobCardImage);
            });

            MessagingCenter.Subscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "UpdateSignature", async (sender, jobCardSignature) =>
            {
                await viewModel.UpdateJobCardSignature(jobCardSignature);
            });
            MessagingCenter.Subscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "SaveSignature", async (sender, jobCardSignature) =>
            {
                await viewModel.CreateJobCardSignatureAsync(jobCardSignature);
            });

            MessagingCenter.Subscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "UpdateEquipment", async (sender, jobCardEquipment) =>
            {
                await viewModel.UpdateJobCardEquipmentAsync(jobCardEquipment);
            });
            MessagingCenter.Subscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "SaveEquipment", async (sender, jobCardEquipment) =>
            {
                await viewModel.CreateJobCardEquipment(jobCardEquipment);
                    // After a new equipment row is stored, only the equipment list is rebound,
                    // using the same null-then-assign step as ResetItemSource.
                    JobCardEquipmentListView.ItemsSource = null;
                JobCardEquipmentListView.ItemsSource = viewModel.JobCardEquipment;
            });

            // Checklists are only updated from their page; no create message is subscribed for
            // them.
            MessagingCenter.Subscribe<JobCardChecklistDetailPage, JobCardChecklist>(this, "UpdateJobCardChecklist", async (sender, jobCardChecklist) =>
            {
                await viewModel.UpdateJobCardChecklistAsync(jobCardChecklist);
            });
        }

        /// <summary>
        /// Closing the page with the back button unsubscribes as Cancel and Save do.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UnsubscribeAll();
            // The base result decides whether the default back navigation runs.
            return base.OnBackButtonPressed();
        }

        private void UnsubscribeAll()
        {
            // Mirrors SubscribeAll one for one. A subscription added there without a matching line
            // here keeps this page receiving messages after it has closed.
            MessagingCenter.Unsubscribe<JobCardNoteDetailPage, JobCardNote>(this, "UpdateNote");
            MessagingCenter.Unsubscribe<JobCardNoteDetailPage, JobCardNote>(this, "SaveNote");
            MessagingCenter.Unsubscribe<JobCardItemDetailPage, JobCardItem>(this, "UpdateItem");
            MessagingCenter.Unsubscribe<JobCardItemDetailPage, JobCardItem>(this, "SaveItem");
            MessagingCenter.Unsubscribe<JobCardImageDetailPage, JobCardImage>(this, "UpdateImage");
            MessagingCenter.Unsubscribe<JobCardImageDetailPage, JobCardImage>(this, "SaveImage");
            MessagingCenter.Unsubscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "UpdateSignature");
            MessagingCenter.Unsubscribe<JobCardSignatureDetailPage, JobCardSignature>(this, "SaveSignature");
            MessagingCenter.Unsubscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "UpdateEquipment");
            MessagingCenter.Unsubscribe<JobCardEquipmentDetailPage, JobCardEquipment>(this, "SaveEquipment");
            MessagingCenter.Unsubscribe<JobCardChecklistDetailPage, JobCardChecklist>(this, "UpdateJobCardChecklist");
        }

        public void OnSelectedClientChanged(object sender, System.EventArgs eventArgs)
        {
            // A cleared client selection is ignored; otherwise the view model looks up the
            // selected item's string form.
            if (ClientAutoComplete.SelectedItem == null)
                return;

            viewModel.GetSelectedClient(ClientAutoComplete.SelectedItem.ToString());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        public void OnSelectedTeamEmployeeChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            // Additions and removals in one event are both applied, and then the persisted
            // assignment is updated once for that event.
            if (!IsLoading)
            {
                if (eventArgs.AddedItems != null)
                {
                    // The string form of the whole AddedItems object is passed, not each item
                    // separately; RemovedItems is handled the same way.
                    viewModel.AddSelectedTeamEmployee(eventArgs.AddedItems.ToString());
                }
            
                if (eventArgs.RemovedItems != null)
                {
                    viewModel.RemoveSelectedTeamEmployee(eventArgs.RemovedItems.ToString());
                }
                viewModel.UpdateAssignedToPersistent();
            }

        }
        public void OnSelectedLocationChanged(object sender, System.EventArgs eventArgs)
        {
            // Unlike job type and status, a cleared location is passed on as null rather than
            // ignored.
            viewModel.GetSelectedLocation(LocationAutoComplete.SelectedItem?.ToString());
        }
        public void OnSelectedJobTypeChanged(object sender, System.EventArgs eventArgs)
        {
            // A cleared picker selection leaves the job type as it is.
            if (JobTypePicker.SelectedItem == null)
                return;
            // The view model receives the string form of the picker item, as the status handler
            // below also does.
            viewModel.GetSelectedJobType(JobTypePicker.SelectedItem.ToString());
        }
        public void OnSelectedStatusChanged(object sender, System.EventArgs eventArgs)
        {
            // A cleared picker selection leaves the status as it is.
            if (StatusPicker.SelectedItem == null)
                return;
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
            // Does nothing when no view model is set.
            if (viewModel != null)
            {
                viewModel.Navigate();
            }
        }

        /// <summary>
        /// Each list shows its rows through the template built by its factory below.
        /// </summary>
        private void SetItemTemplates()
        {
            // Notes, time logs, checklists and equipment get factory methods that return a
            // DataTemplate. Items, images and signatures wrap a method in a DataTemplate, and that
            // method builds one cell per row.
            JobCardNotesListView.ItemTemplate = LoadDataTemplate();
            JobCardTimeLogListView.ItemTemplate = CreateDateRangeTemplate();
            // One StockItemTemplate instance is created here, and its method is called for every
            // row.
            JobCardItemsListView.ItemTemplate = new DataTemplate(new StockItemTemplate().LoadDataTemplate);
            JobCardChecklistsListView.ItemTemplate = CreateDescriptionItemTemplate();
            JobCardEquipmentListView.ItemTemplate = CreateEquipmentItemTemplate();
            JobCardImagesListView.ItemTemplate = new DataTemplate(LoadImageDataTemplate);
            JobCardSignaturesListView.ItemTemplate = new DataTemplate(CreateImageItemCell);
        }

        #region Help Methods.
        /// <summary>
        /// List item data template
        /// </summary>
        /// <returns>returns data template</returns>
        public Xamarin.Forms.DataTemplate LoadDataTemplate()
        {
            // The factory runs once per row, so each cell gets its own controls.
            return new Xamarin.Forms.DataTemplate(() =>
            {
                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();
                Xamarin.Forms.StackLayout parentStackLayout = new Xamarin.Forms.StackLayout { Padding = 10 };
                // The font size is set as a local value, which takes precedence over the same
                // property in the dynamic style applied below.
                Xamarin.Forms.Label descriptionLabel = new Xamarin.Forms.Label { FontSize = 16, LineBreakMode = LineBreakMode.NoWrap };
                descriptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemDetailTextStyle");
                Xamarin.Forms.Label userDisplayNameLabel = new Xamarin.Forms.Label { FontSize = 8, LineBreakMode = LineBreakMode.NoWrap };
                userDisplayNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "UserDisplayName");
                userDisplayNameLabel.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemTextStyle");
                Xamarin.Forms.Label dateTimeLabel = new Xamarin.Forms.Label { FontSize = 8, LineBreakMode = LineBreakMode.NoWrap };
                dateTimeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, "DateTime");
                dateTimeLabel.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "ListItemTextStyle");

                parentStackLayout.Children.Add(descriptionLabel);
                parentStackLayout.Children.Add(userDisplayNameLabel);
                parentStackLayout.Children.Add(dateTimeLabel);
                viewCell.View = parentStackLayout;
                return viewCell;
            });
        }
        #endregion

        private DataTemplate CreateDateRangeTemplate()
        {
            return new DataTemplate(() =>
            {
                var startDateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                startDateLabel.SetBinding(Label.TextProperty, "StartDate");
                startDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                // The start date is the large line and the end date the small one beneath it; both
                // are plain bound text.
                startDateLabel.FontSize = 16;

                var endDateLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                endDateLabel.SetBinding(Label.TextProperty, "EndDate");
                endDateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                endDateLabel.FontSize = 8;

                var layout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                layout.Children.Add(startDateLabel);
                layout.Children.Add(endDateLabel);

                return new ViewCell
                {
                    View = layout
                };
            });
        }

        private sealed partial class StockItemTemplate
        {
            /// <summary>
            /// Builds one stock item row. It returns object so that it fits DataTemplate's
            /// Func&lt;object&gt; constructor.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var stockCodeLabel = new Label();
                Grid.SetColumn(stockCodeLabel, 0);
                Grid.SetRow(stockCodeLabel, 0);
                stockCodeLabel.SetBinding(Label.TextProperty, "ItemStockCode");
                stockCodeLabel.LineBreakMode = LineBreakMode.NoWrap;
                stockCodeLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
                stockCodeLabel.FontSize = 16;
                stockCodeLabel.FontAttributes = FontAttributes.Italic;

                var descriptionLabel = new Label();
                Grid.SetColumn(descriptionLabel, 0);
                Grid.SetRow(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.LineBreakMode = LineBreakMode.NoWrap;
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                descriptionLabel.FontSize = 12;
                // Font attributes of the description and quantity follow each row's IsParentStyle
                // value, while the stock code stays italic.
                descriptionLabel.SetBinding(Label.FontAttributesProperty, "IsParentStyle");

                var quantityLabel = new Label();
                Grid.SetColumn(quantityLabel, 1);
                Grid.SetRow(quantityLabel, 1);
                // The format wraps the bound value; for example, a Quantity of 3 shows as Qty: 3.
                quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "Qty: {0}"));
                quantityLabel.LineBreakMode = LineBreakMode.NoWrap;
                quantityLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                quantityLabel.FontSize = 12;
                quantityLabel.SetBinding(Label.FontAttributesProperty, "IsParentStyle");

                // Star widths split the row 70:30, so a 300-wide grid gives 210 to the stock code
                // and description and 90 to the quantity. The stock code sits in row 0 and the
                // description in row 1, with the quantity beside it.
                var grid = new Grid
                {
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) }
                    }
                };
                grid.Children.Add(stockCodeLabel);
                grid.Children.Add(descriptionLabel);
                grid.Children.Add(quantityLabel);

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                stackLayout.Children.Add(grid);

                return new ViewCell
                {
                    View = stackLayout
                };
            }
        }

        /// <summary>
        /// Creates the list item template that shows a description.
        /// </summary>
        /// <returns>The data template.</returns>
        private DataTemplate CreateDescriptionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var descriptionLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // Only the Description line is shown for each checklist row.
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                descriptionLabel.FontSize = 16;

                var itemLayout = new StackLayout
                {
                    Padding = new Thickness(10)
                };
                itemLayout.Children.Add(descriptionLabel);

                return new ViewCell
                {
                    View = itemLayout
                };
            });
        }

        private DataTemplate CreateEquipmentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Padding = new Thickness(10) };

                // The serial number is the medium headline, and make, model and booking date
                // follow in small text.
                layout.Children.Add(CreateItemLabel("SerialNumber", "ListItemDetailTextStyle", NamedSize.Medium));
                layout.Children.Add(CreateItemLabel("Make", "ListItemTextStyle", NamedSize.Small));
                layout.Children.Add(CreateItemLabel("Model", "ListItemTextStyle", NamedSize.Small));
                layout.Children.Add(CreateItemLabel("DateBookedIn", "ListItemTextStyle", NamedSize.Small));

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Shared by the equipment template: each call makes a no-wrap label bound to path, styled
        /// by styleKey and sized by a named size.
        /// </summary>
        private static Label CreateItemLabel(string path, string styleKey, NamedSize size)
        {
            var label = new Label { LineBreakMode = LineBreakMode.NoWrap };
            label.SetBinding(Label.TextProperty, path);
            label.SetDynamicResource(VisualElement.StyleProperty, styleKey);
            // Named sizes resolve per platform, so the same NamedSize gives different sizes on iOS
            // and Android.
            label.FontSize = Device.GetNamedSize(size, typeof(Label));
            return label;
        }

        /// <summary>
        /// Loads the data template.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadImageDataTemplate()
        {
            // AspectFit keeps the whole image visible inside its bounds instead of cropping it.
            var image = new Image()
            {
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            image.SetBinding(Image.SourceProperty, "ImageStream");
            // iOS rows get an image height of 150 and Android rows 100; other platforms set no
            // height and leave it to layout.
            if (Device.RuntimePlatform == Device.iOS)
            {
                image.HeightRequest = 150;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                image.HeightRequest = 100;
            }

            var descriptionLabel = new Label()
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            descriptionLabel.FontSize = 8;

            var timeStampLabel = new Label()
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            timeStampLabel.SetBinding(Label.TextProperty, "TimeStamp");
            timeStampLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            timeStampLabel.FontSize = 8;

            return new ViewCell()
            {
                View = new StackLayout()
                {
                    Children =
                    {
                        image,
                        descriptionLabel,
                        timeStampLabel
                    },
                    Padding = 10
                }
            };
        }

        /// <summary>
        /// Signature rows show the image and its timestamp but, unlike image rows, no description.
        /// </summary>
        private static ViewCell CreateImageItemCell()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(10)
            };

            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, "ImageStream");
            // Uses the same platform heights as image rows: 150 on iOS, 100 on Android and none
            // elsewhere.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    image.HeightRequest = 150;
                    break;
                case Device.Android:
                    image.HeightRequest = 100;
                    break;
            }
            layout.Children.Add(image);

            var timeStampLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap
            };
            timeStampLabel.SetBinding(Label.TextProperty, "TimeStamp");
            timeStampLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            timeStampLabel.FontSize = 8;
            layout.Children.Add(timeStampLabel);

            return new ViewCell
            {
                View = layout
            };
        }
    }
}
