/*
 * Backs the screen that adds or edits one job card. It wraps a JobCard, exposes its fields as
 * change-notifying properties, and reads and writes the shared lists kept in LocalRepository,
 * narrowing them to rows whose JobCard matches this card's Oid. The constructor either builds a
 * new card with defaults and links the current user to it, or adopts the card passed in. It then
 * fills the location, team-member and equipment lists and runs the checklist, image, item and note
 * loads. Team and employee assignments are never deleted outright; rows in the shared TeamEmployee
 * list are marked with an Add or Remove operation instead. Changes to items, checklists or the
 * resolution can invalidate existing signatures.
 */
using TorsaTo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorsaTo.Models;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using Akavache;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using TorsaTo.Views;
using Xamarin.Essentials;
using System.Data;
using System.Runtime.CompilerServices;
using Location = TorsaTo.Models.Location;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Most properties below forward straight to the wrapped JobCard, so this class holds almost no
    /// copy of card data. Only the split booked date and time parts, the due date and a few
    /// per-card filtered lists live in fields of its own.
    /// </summary>
    [JobCardValidation(ErrorMessage = "Resolution is required when completing a job")]
    public class JobCardDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// There is one busy flag per load step. Each Execute method returns at once while its flag
        /// is set, so a second call made during a load does nothing.
        /// </summary>
        bool isItemsBusy;
        bool isImagesBusy;
        bool isEquipmentBusy;
        bool isGalleryBusy;
        bool isChecklistsBusy;
        bool isNotesBusy;
        JobCard jobCard;
        /// <summary>
        /// This only caches the last StatusCompleted result; the getter recomputes it from
        /// StatusList on every read and never reads this field first.
        /// </summary>
        bool statusCompleted;
        /// <summary>
        /// These hold the date and time parts of BookedTime and BookedTimeEnd so they can be edited
        /// separately. They are copied from the card once, at the end of the constructor, and reach
        /// the card again only through CalculateBookedTime and CalculateBookedTimeEnd, so setting
        /// them alone leaves the card unchanged.
        /// </summary>
        TimeSpan bookedTimeTime;
        DateTime bookedTimeDate;
        TimeSpan bookedTimeEndTime;
        /// <summary>
        /// The due date is held only in this view model; nothing in this class copies it to or from
        /// the JobCard.
        /// </summary>
        DateTime dueDate;
        DateTime bookedTimeEndDate;

        /// <summary>
        /// Each command wraps the matching Execute method. The constructor assigns them and then
        /// calls the checklist, image, item and note loads directly, so the first load does not
        /// wait for any command to run.
        /// </summary>
        public Command LoadImagesCommand { get; set; }
        public Command LoadEquipmentCommand { get; set; }
        public Command LoadChecklistsCommand { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command LoadNotesCommand { get; set; }

        /// <summary>
        /// These busy setters raise a notification under the literal property name on every
        /// assignment, even when the value has not changed.
        /// </summary>
        public bool IsItemsBusy
        {
            get { return isItemsBusy; }
            set
            {
                isItemsBusy = value;
                OnPropertyChanged("IsItemsBusy");
            }
        }

        public bool IsImagesBusy
        {
            get { return isImagesBusy; }
            set
            {
                isImagesBusy = value;
                OnPropertyChanged("IsImagesBusy");
            }
        }

        public bool IsEquipmentBusy
        {
            get { return isEquipmentBusy; }
            set
            {
                isEquipmentBusy = value;
                OnPropertyChanged("IsEquipmentBusy");
            }
        }

        public bool IsGalleryBusy
        {
            get { return isGalleryBusy; }
            set
            {
                isGalleryBusy = value;
                OnPropertyChanged("IsGalleryBusy");
            }
        }

        public bool IsChecklistsBusy
        {
            get { return isChecklistsBusy; }
            set
            {
                isChecklistsBusy = value;
                OnPropertyChanged("IsChecklistsBusy");
            }
        }

        public bool IsNotesBusy
        {
            get { return isNotesBusy; }
            set
            {
                isNotesBusy = value;
                OnPropertyChanged("IsNotesBusy");
            }
        }

        /// <summary>
        /// This is read live from the connectivity plugin on each access. No change notification is
        /// raised for it here, so a binding only sees a new value when it reads the property again.
        /// </summary>
        public bool IsOffline
        {
            get { return !CrossConnectivity.Current.IsConnected; }
        }

        /// <summary>
        /// A null argument creates a new card; a non-null one is edited directly, since every
        /// property setter writes through to it. Any exception during setup is rethrown as a plain
        /// Exception that carries the message.
        /// </summary>
        public JobCardDetailViewModel(JobCard jobCard = null)
        {
            try
            {
                IsNewJobCard = jobCard == null;

                Title = IsNewJobCard ? "Add job card" : "Edit job card";

                // This is the first status with IsDefault true. It is null when StatusList is null
                // or has no default, and that leaves the new card with an empty description and a
                // Guid.Empty status.
                Status defaultStatus = LocalRepository.StatusList?.Where(s => s.IsDefault == true).FirstOrDefault();
                if (jobCard == null)
                {
                    JobCard = new JobCard();
                    // The new card gets its Oid at once, so the team row below and every per-card
                    // filter can refer to it before the card is ever saved.
                    JobCard.Oid = Guid.NewGuid();
                    JobCard.User = App.CurrentUser.Oid;
                    StatusDescription = defaultStatus?.StatusDescription ?? "";
                    JobCard.Status = defaultStatus?.Oid ?? Guid.Empty;
                    // A new card is booked for one hour from now. For example, a card created at
                    // 09:15 runs from 09:15 to 10:15 today, and the split fields pick up these
                    // values at the end of the constructor.
                    BookedTime = DateTime.Now;
                    BookedTimeEnd = DateTime.Now.AddHours(1);
                    JobCard.DateOfIssue = DateTime.Now;
                    // The creating user is linked to the new card through a TeamEmployee row
                    // marked Add in the shared list. PopulateTeamEmployeeList reads that list just
                    // below, so the user shows up already selected.
                    TeamEmployee teamEmployee = new TeamEmployee()
                    {
                        Oid = Guid.NewGuid(),
                        Employee = App.CurrentUser.Oid,
                        JobCard = JobCard.Oid,
                        Operation = ApiOperation.Add
                    };
                    LocalRepository.JobCardTeamEmployeeList.Add(teamEmployee);
                    // A new card starts with empty signature and note collections, so
                    // JobCardSignatures and the signature checks have a collection to work on
                    // instead of null.
                    JobCard.JobCardSignature = new ObservableCollection<JobCardSignature>();
                    JobCard.JobCardNote = new ObservableCollection<JobCardNote>();
                }
                else
                {
                    this.JobCard = jobCard;
                }
                // These steps run only after JobCard is set, because each one filters by the
                // card's Oid or Client. For a new card the Client is Guid.Empty, so the location
                // choices stay empty until a client is picked.
                this.PopulateLocationList();
                this.PopulateTeamEmployeeList();
                this.PopulateJobCardEquipment();
                LoadImagesCommand = new Command(() => ExecuteLoadImagesCommand());
                LoadEquipmentCommand = new Command(() => ExecuteLoadEquipmentCommand());
                LoadChecklistsCommand = new Command(() => ExecuteLoadChecklistsCommand());
                LoadItemsCommand = new Command(() => ExecuteLoadItemsCommand());
                LoadNotesCommand = new Command(() => ExecuteLoadNotesCommand());
                this.ExecuteLoadChecklistsCommand();
                this.ExecuteLoadImagesCommand();
                this.ExecuteLoadItemsCommand();
                this.ExecuteLoadNotesCommand();

                // The split happens after BookedTime and BookedTimeEnd are final, so the date and
                // time fields get the new-card defaults and an existing card's stored values
                // alike.
                BookedTimeTime = BookedTime.TimeOfDay;
                BookedTimeDate = BookedTime.Date;
                BookedTimeEndTime = BookedTimeEnd.TimeOfDay;
                BookedTimeEndDate = BookedTimeEnd.Date;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Adds a row marked Add that links the current user to this card, but only when no row for
        /// that user and card exists. Any existing row counts, including one whose operation is
        /// Remove, so a user removed during this session is not linked again here.
        /// </summary>
        internal void CheckJobCardIsAssignedToCurrentUser()
        {
            var teamEmployeeJobCard = LocalRepository.JobCardTeamEmployeeList.Where(t => t.JobCard == JobCard.Oid && t.Employee == App.CurrentUser.Oid).FirstOrDefault();
            if (teamEmployeeJobCard == null)
            {
                TeamEmployee teamEmployee = new TeamEmployee()
                {
                    Oid = Guid.NewGuid(),
                    Employee = App.CurrentUser.Oid,
                    JobCard = JobCard.Oid,
                    Operation = ApiOperation.Add
                };
                LocalRepository.JobCardTeamEmployeeList.Add(teamEmployee);
            }
        }

        /// <summary>
        /// Replacing the card raises a notification only for JobCard. Bindings to forwarded
        /// properties such as ClientFirstName are not told to refresh.
        /// </summary>
        public JobCard JobCard
        {
            get { return jobCard; }
            set
            {
                jobCard = value;
                OnPropertyChanged("JobCard");
            }
        }

        /// <summary>
        /// A JobCard.Status that matches no status, or a null IsCompleted, counts as not
        /// completed.
        /// </summary>
        public bool StatusCompleted
        {
            // This is evaluated on every read, so it follows JobCard.Status as soon as that
            // changes, even though no notification is raised for StatusCompleted.
            get
            {
                statusCompleted = LocalRepository.StatusList.Where(s => s.Oid == JobCard.Status)?.FirstOrDefault()?.IsCompleted == true;
                return statusCompleted;
            }
        }

        /// <summary>
        /// Every per-card filter in this class compares against this value, so changing it detaches
        /// the notes, items, checklists, images and equipment views from rows already stored under
        /// the old Oid.
        /// </summary>
        public Guid Oid
        {
            get { return JobCard.Oid; }
            set
            {
                JobCard.Oid = value;
                OnPropertyChanged("Oid");
            }
        }

        public string StatusDescription
        {
            get { return JobCard.StatusDescription; }
            set
            {
                JobCard.StatusDescription = value;
                OnPropertyChanged("StatusDescription");
            }
        }

        public string ClientFirstName
        {
            get { return JobCard.ClientFirstName; }
            set
            {
                JobCard.ClientFirstName = value;
                OnPropertyChanged("ClientFirstName");
            }
        }

        public string ClientLastName
        {
            get { return JobCard.ClientLastName; }
            set
            {
                JobCard.ClientLastName = value;
                OnPropertyChanged("ClientLastName");
            }
        }

        public string ClientCompany
        {
            get { return JobCard.ClientCompany; }
            set
            {
                JobCard.ClientCompany = value;
                OnPropertyChanged("ClientCompany");
            }
        }

        /// <summary>
        /// Looks the client up in ClientList by JobCard.Client and returns its FullName. An unset
        /// client and a client missing from the list both give an empty string.
        /// </summary>
        public string ClientFullName
        {
            get
            {
                if (JobCard.Client == Guid.Empty)
                    return "";

                var client = ClientList.Where(i => i.Oid == JobCard.Client)?.FirstOrDefault();
                if (client != null)
                    return client.FullName;

                return "";
            }
        }

        /// <summary>
        /// Resolves the card's location id against LocationList and returns that location's
        /// FullAddress. A null or empty id, or an id with no match, gives an empty string.
        /// </summary>
        public string LocationDescription
        {
            get
            {
                if (JobCard.JobCardLocation == null || JobCard.JobCardLocation == Guid.Empty)
                    return "";

                var location = LocationList.Where(i => i.Oid == JobCard.JobCardLocation)?.FirstOrDefault();
                if (location != null)
                    return location.FullAddress;

                return "";
            }
        }
        /// <summary>
        /// The Required check fails only on null, so Guid.Empty still counts as present here, even
        /// though JobTypeDescription shows it as empty.
        /// </summary>
        [Required(ErrorMessage = "job type is required")]
        public Guid? JobType
        {
            get { return JobCard.JobType; }
            set
            {
                JobCard.JobType = value;
                OnPropertyChanged("JobType");
            }
        }

        /// <summary>
        /// The OnPropertyChanged override at the end of the class keeps this in step with JobType
        /// whenever JobType is set through its property.
        /// </summary>
        public JobType JobTypeNavigation
        {
            get { return JobCard.JobTypeNavigation; }
            set
            {
                JobCard.JobTypeNavigation = value;
                OnPropertyChanged("JobTypeNavigation");
            }
        }

        /// <summary>
        /// As with JobType, only null fails this check; the setter writes through to the card and
        /// notifies under JobCardLocation.
        /// </summary>
        [Required(ErrorMessage = "job location is required")]
        public Guid? JobCardLocation
        {
            get { return JobCard.JobCardLocation; }
            set
            {
                JobCard.JobCardLocation = value;
                OnPropertyChanged("JobCardLocation");
            }
        }

        /// <summary>
        /// Resolves JobCard.JobType to the Type text of the matching entry in JobTypeList. A null
        /// or empty id, or an id with no match, gives an empty string.
        /// </summary>
        public string JobTypeDescription
        {
            get
            {
                if (JobCard.JobType == null || JobCard.JobType == Guid.Empty)
                    return "";

                var jobType = JobTypeList.Where(i => i.Oid == JobCard.JobType)?.FirstOrDefault();
                if (jobType != null)
                    return jobType.Type;

                return "";
            }
        }

        /// <summary>
        /// Setting Client alone neither refreshes ClientFullName nor rebuilds the location choices.
        /// GetSelectedClient does the rebuild after it assigns this.
        /// </summary>
        public Guid Client
        {
            get { return JobCard.Client; }
            set
            {
                JobCard.Client = value;
                OnPropertyChanged("Client");
            }
        }

        public string ClientEmail
        {
            get { return JobCard.ClientEmail; }
            set
            {
                JobCard.ClientEmail = value;
                OnPropertyChanged("ClientEmail");
            }
        }

        public string ClientCell
        {
            get { return JobCard.ClientCell; }
            set
            {
                JobCard.ClientCell = value;
                OnPropertyChanged("ClientCell");
            }
        }

        /// <summary>
        /// The setter writes the card's LocationLocationName field but raises its notification
        /// under the name LocationName.
        /// </summary>
        public string LocationName
        {
            get { return JobCard.LocationLocationName; }
            set
            {
                JobCard.LocationLocationName = value;
                OnPropertyChanged("LocationName");
            }
        }

        public string LocationStreet
        {
            get { return JobCard.LocationStreet; }
            set
            {
                JobCard.LocationStreet = value;
                OnPropertyChanged("LocationStreet");
            }
        }

        public string LocationSuburb
        {
            get { return JobCard.LocationSuburb; }
            set
            {
                JobCard.LocationSuburb = value;
                OnPropertyChanged("LocationSuburb");
            }
        }

        public string LocationCity
        {
            get { return JobCard.LocationCity; }
            set
            {
                JobCard.LocationCity = value;
                OnPropertyChanged("LocationCity");
            }
        }

        public string LocationTitle
        {
            get { return JobCard.LocationTitle; }
            set
            {
                JobCard.LocationTitle = value;
                OnPropertyChanged("LocationTitle");
            }
        }

        public string LocationPostalCode
        {
            get { return JobCard.LocationPostalCode; }
            set
            {
                JobCard.LocationPostalCode = value;
                OnPropertyChanged("LocationPostalCode");
            }
        }

        public string LocationFullAddress
        {
            get { return JobCard.LocationFullAddress; }
            set
            {
                JobCard.LocationFullAddress = value;
                OnPropertyChanged("LocationFullAddress");
            }
        }

        public string LocationGeoCodeAddress
        {
            get { return JobCard.LocationGeoCodeAddress; }
            set
            {
                JobCard.LocationGeoCodeAddress = value;
                OnPropertyChanged("LocationGeoCodeAddress");
            }
        }

        /// <summary>
        /// Gives an empty string when no contact can be found. When a contact is found it returns
        /// that contact's own FirstName, which may itself be null.
        /// </summary>
        public string ContactFirstName
        {
            get
            {
                if (ClientContact != null)
                {
                    return ClientContact?.FirstName;
                }
                return "";
            }
        }

        public string ContactLastName
        {
            get
            {
                if (ClientContact != null)
                {
                    return ClientContact?.LastName;
                }
                return "";
            }
        }

        public string ContactCellNo
        {
            get
            {
                if (ClientContact != null)
                {
                    return ClientContact?.CellNo;
                }
                return "";
            }
        }

        public string ReferenceNumber
        {
            get { return JobCard.ReferenceNumber; }
            set
            {
                JobCard.ReferenceNumber = value;
                OnPropertyChanged("ReferenceNumber");
            }
        }

        public string PolicyNumber
        {
            get { return JobCard.PolicyNumber; }
            set
            {
                JobCard.PolicyNumber = value;
                OnPropertyChanged("PolicyNumber");
            }
        }

        public string Notes
        {
            get { return JobCard.Notes; }
            set
            {
                JobCard.Notes = value;
                OnPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// Only an actual change of text marks the card with DeleteSignature and notifies.
        /// Assigning the same value again leaves both the flag and the notification untouched.
        /// </summary>
        public string Resolution
        {
            get { return JobCard.Resolution; }
            set
            {
                if (JobCard.Resolution != value)
                {
                    JobCard.Resolution = value;
                    JobCard.DeleteSignature = true;
                    OnPropertyChanged("Resolution");
                }
            }
        }

        /// <summary>
        /// This property is static, so every instance shares it and no change notification is
        /// raised. The setter replaces the repository list only when it is given a different
        /// instance.
        /// </summary>
        public static ObservableCollection<Team> TeamList
        {
            get { return LocalRepository.TeamList; }
            set
            {
                if (LocalRepository.TeamList != value)
                    LocalRepository.TeamList = value;
            }
        }

        public static ObservableCollection<Employee> EmployeeList
        {
            get { return LocalRepository.EmployeeList; }
            set
            {
                if (LocalRepository.EmployeeList != value)
                    LocalRepository.EmployeeList = value;
            }
        }

        /// <summary>
        /// This is the shared list of team and employee rows for all cards. Per-card views filter
        /// it by JobCard.Oid, and the add and remove methods mark rows in it.
        /// </summary>
        public ObservableCollection<TeamEmployee> JobCardTeamEmployeeListFull
        {
            get
            {
                return LocalRepository.JobCardTeamEmployeeList;
            }
            set
            {
                LocalRepository.JobCardTeamEmployeeList = value;
            }
        }

        /// <summary>
        /// Stores the selected names on the card joined by a comma and a space; for example, the
        /// selections A and B give "A, B", and an empty selection gives an empty string. A null
        /// selection list leaves the stored value as it was, and any error is only logged.
        /// </summary>
        internal void UpdateAssignedToPersistent()
        {
            try
            {
                if (this.SelectedTeamEmployeeDescriptionList != null)
                {
                    string assignedTo = string.Join(", ", this.SelectedTeamEmployeeDescriptionList);
                    this.JobCard.AssignedToPersistent = assignedTo;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// The setter writes through to the repository and notifies only when it is given a
        /// different collection instance.
        /// </summary>
        public ObservableCollection<Client> ClientList
        {
            get { return LocalRepository.ClientList; }
            set
            {
                if (LocalRepository.ClientList != value)
                {
                    LocalRepository.ClientList = value;
                    OnPropertyChanged("ClientList");
                }
            }
        }

        public ObservableCollection<string> ClientFullNameList
        {
            get { return LocalRepository.ClientFullNameList; }
            set
            {
                if (LocalRepository.ClientFullNameList != value)
                {
                    LocalRepository.ClientFullNameList = value;
                    OnPropertyChanged("ClientFullNameList");
                }
            }
        }


        public ObservableCollection<Status> StatusList
        {
            get { return LocalRepository.StatusList; }
            set
            {
                if (LocalRepository.StatusList != value)
                {
                    LocalRepository.StatusList = value;
                    OnPropertyChanged("StatusList");
                }
            }
        }

        public ObservableCollection<MobilePropertyOverride> MobilePropertyOverrideList
        {
            get { return LocalRepository.MobilePropertyOverrideList; }
        }

        public ObservableCollection<string> StatusDescriptionList
        {
            get { return LocalRepository.StatusDescriptionList; }
            set
            {
                if (LocalRepository.StatusDescriptionList != value)
                {
                    LocalRepository.StatusDescriptionList = value;
                    OnPropertyChanged("StatusDescriptionList");
                }
            }
        }

        public ObservableCollection<JobType> JobTypeList
        {
            get { return LocalRepository.JobTypeList; }
            set
            {
                if (LocalRepository.JobTypeList != value)
                {
                    LocalRepository.JobTypeList = value;
                    OnPropertyChanged("JobTypeList");
                }
            }
        }

        public ObservableCollection<Checklist> ChecklistList
        {
            get { return LocalRepository.ChecklistList; }
            set
            {
                if (LocalRepository.ChecklistList != value)
                {
                    LocalRepository.ChecklistList = value;
                    OnPropertyChanged("ChecklistList");
                }
            }
        }

        public ObservableCollection<string> JobTypeDescriptionList
        {
            get { return LocalRepository.JobTypeDescriptionList; }
            set
            {
                if (LocalRepository.JobTypeDescriptionList != value)
                {
                    LocalRepository.JobTypeDescriptionList = value;
                    OnPropertyChanged("JobTypeDescriptionList");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from whether a card was passed in; the constructor also uses
        /// it to choose the Title.
        /// </summary>
        public bool IsNewJobCard { get; set; }

        /// <summary>
        /// This writes straight to the card. The split date and time fields are not updated from
        /// here, so setting BookedTime after construction leaves BookedTimeDate and BookedTimeTime
        /// as they were.
        /// </summary>
        public DateTime BookedTime
        {
            get { return JobCard.BookedTime; }
            set
            {
                JobCard.BookedTime = value;
                OnPropertyChanged("BookedTime");
            }
        }

        public TimeSpan BookedTimeTime
        {
            get { return bookedTimeTime; }
            set
            {
                bookedTimeTime = value;
                OnPropertyChanged("BookedTimeTime");
            }
        }

        public DateTime BookedTimeDate
        {
            get { return bookedTimeDate; }
            set
            {
                bookedTimeDate = value;
                OnPropertyChanged("BookedTimeDate");
            }
        }

        public DateTime BookedTimeEnd
        {
            get { return JobCard.BookedTimeEnd; }
            set
            {
                JobCard.BookedTimeEnd = value;
                OnPropertyChanged("BookedTimeEnd");
            }
        }

        public TimeSpan BookedTimeEndTime
        {
            get { return bookedTimeEndTime; }
            set
            {
                bookedTimeEndTime = value;
                OnPropertyChanged("BookedTimeEndTime");
            }
        }

        public DateTime DueDate
        {
            get { return dueDate; }
            set
            {
                dueDate = value;
                OnPropertyChanged("DueDate");
            }
        }
        public string JobCardNumber
        {
            get { return JobCard.JobCardNumber; }
            set
            {
                JobCard.JobCardNumber = value;
                OnPropertyChanged("JobCardNumber"); ;
            }

        }

        public DateTime BookedTimeEndDate
        {
            get { return bookedTimeEndDate; }
            set
            {
                bookedTimeEndDate = value;
                OnPropertyChanged("BookedTimeEndDate");
            }
        }

        /// <summary>
        /// True only when the card has at least one signature and the setting
        /// ChangesToJobCardDeleteSignatureMobile is true, which is the same setting
        /// DeleteJobCardSignatures checks before deleting. Missing settings, null signatures or any
        /// exception give false.
        /// </summary>
        public bool DisplaySignatureDeletionWarning
        {
            get
            {
                try
                {
                    bool displaySignatureDeletionWarning = false;
                    if (JobCardSignatures != null)
                    {
                        if (App.Settings != null && App.Settings.ChangesToJobCardDeleteSignatureMobile == true && JobCardSignatures.Count > 0)
                        {
                            displaySignatureDeletionWarning = true;
                        }
                    }
                    else
                    {
                        displaySignatureDeletionWarning = false;
                    }
                    return displaySignatureDeletionWarning;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds address strings for the selected client only and is rebuilt by
        /// PopulateLocationList. Unlike LocationList, this collection belongs to this instance and
        /// not to the repository.
        /// </summary>
        ObservableCollection<string> locationDescriptionList = new ObservableCollection<string>();
        public ObservableCollection<string> LocationDescriptionList
        {
            get
            {
                return locationDescriptionList;
            }
            set
            {
                locationDescriptionList = value;
                OnPropertyChanged("LocationDescriptionList");
            }
        }

        public ObservableCollection<Location> LocationList
        {
            get { return LocalRepository.LocationList; }
            set
            {
                if (LocalRepository.LocationList != value)
                {
                    LocalRepository.LocationList = value;
                    OnPropertyChanged("LocationList");
                }
            }
        }

        /// <summary>
        /// A snapshot of this card's rows taken once in PopulateTeamEmployeeList. Later add and
        /// remove changes go to the shared list and do not reach this copy.
        /// </summary>
        ObservableCollection<TeamEmployee> teamEmployeeList = new ObservableCollection<TeamEmployee>();
        public ObservableCollection<TeamEmployee> TeamEmployeeList
        {
            get
            {
                return teamEmployeeList;
            }
            set
            {
                teamEmployeeList = value;
                OnPropertyChanged("TeamEmployeeList");
            }
        }

        /// <summary>
        /// Offers every team name followed by every employee full name, skipping null or empty
        /// ones. A team and an employee with the same name appear as two entries.
        /// </summary>
        ObservableCollection<string> teamEmployeeDescriptionList = new ObservableCollection<string>();
        public ObservableCollection<string> TeamEmployeeDescriptionList
        {
            get
            {
                return teamEmployeeDescriptionList;
            }
            set
            {
                teamEmployeeDescriptionList = value;
                OnPropertyChanged("TeamEmployeeDescriptionList");
            }
        }

        /// <summary>
        /// The names currently assigned to the card. AddSelectedTeamEmployee and
        /// RemoveSelectedTeamEmployee keep it in step with the row operations, and
        /// UpdateAssignedToPersistent joins it into a single stored string.
        /// </summary>
        ObservableCollection<string> selectedTeamEmployeeDescriptionList = new ObservableCollection<string>();
        public ObservableCollection<string> SelectedTeamEmployeeDescriptionList
        {
            get
            {
                return selectedTeamEmployeeDescriptionList;
            }
            set
            {
                selectedTeamEmployeeDescriptionList = value;
                OnPropertyChanged("SelectedTeamEmployeeDescriptionList");
            }
        }

        /// <summary>
        /// Each read builds a new filtered copy, so items added to the returned collection never
        /// reach JobCardNotesFull. The copy reflects the shared list only at the moment it is read.
        /// </summary>
        public ObservableCollection<JobCardNote> JobCardNotes
        {
            get
            {
                return new ObservableCollection<JobCardNote>(JobCardNotesFull.Where(i => i.JobCard == Oid));
            }
        }

        /// <summary>
        /// The contact is reached through the card's location. A missing location navigation, a
        /// location with no ClientContact, or a contact id not found in ClientContactList all give
        /// null.
        /// </summary>
        public ClientContact ClientContact
        {
            get
            {
                if (JobCard.JobCardLocationNavigation != null)
                {
                    if (JobCard.JobCardLocationNavigation.ClientContact.HasValue)
                    {
                        return LocalRepository.ClientContactList.Where(i => i.Oid == JobCard.JobCardLocationNavigation.ClientContact)?.FirstOrDefault();
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Notes for all cards; GetNotes replaces the whole collection each time results arrive,
        /// and JobCardNotes filters it down to this card.
        /// </summary>
        public ObservableCollection<JobCardNote> JobCardNotesFull
        {
            get
            {
                return LocalRepository.JobCardNotesFull;
            }
            set
            {
                LocalRepository.JobCardNotesFull = value;
                OnPropertyChanged("JobCardNotesFull");
            }
        }

        public ObservableCollection<JobCardTimeLog> JobCardTimeLogsFull
        {
            get
            {
                return LocalRepository.JobCardTimeLogsFull;
            }
            set
            {
                LocalRepository.JobCardTimeLogsFull = value;
                OnPropertyChanged("JobCardTimeLogsFull");
            }
        }

        /// <summary>
        /// Like JobCardNotes, this builds a new copy filtered to this card on every read.
        /// </summary>
        public ObservableCollection<JobCardTimeLog> JobCardTimeLogs
        {
            get
            {
                return new ObservableCollection<JobCardTimeLog>(JobCardTimeLogsFull.Where(i => i.JobCard == Oid));
            }
        }

        public ObservableCollection<JobCardItem> JobCardItemsFull
        {
            get
            {
                return LocalRepository.JobCardItemsFull;

            }
            set
            {
                LocalRepository.JobCardItemsFull = value;
                OnPropertyChanged("JobCardItemsFull");
            }
        }

        /// <summary>
        /// This card's items in ascending DateTime order, built as a new copy on each read, so the
        /// populate step can remove from the shared list while it loops over this.
        /// </summary>
        public ObservableCollection<JobCardItem> JobCardItems
        {
            get
            {
                return new ObservableCollection<JobCardItem>(JobCardItemsFull.Where(i => i.JobCard == Oid)
                    .OrderBy(j => j.DateTime));
            }
        }

        public ObservableCollection<JobCardChecklist> JobCardChecklists
        {
            get
            {
                return new ObservableCollection<JobCardChecklist>(JobCardChecklistsFull.Where(i => i.JobCard == Oid));
            }

        }

        /// <summary>
        /// The setter replaces the repository list only when it is given a different instance, and
        /// notifies only in that case.
        /// </summary>
        public ObservableCollection<JobCardChecklist> JobCardChecklistsFull
        {
            get
            {
                return LocalRepository.JobCardChecklistsFull;
            }
            set
            {
                if (LocalRepository.JobCardChecklistsFull != value)
                {
                    LocalRepository.JobCardChecklistsFull = value;
                    OnPropertyChanged("JobCardChecklistsFull");
                }
            }
        }

        /// <summary>
        /// Unlike the other per-card lists, this already filtered list is stored in the repository
        /// itself, so PopulateJobCardImages overwrites one shared slot instead of a field of this
        /// instance.
        /// </summary>
        public ObservableCollection<JobCardImage> JobCardImages
        {
            get
            {
                return LocalRepository.JobCardImages;

            }
            set
            {
                LocalRepository.JobCardImages = value;
                OnPropertyChanged("JobCardImages");
            }
        }

        /// <summary>
        /// The signatures live on the card itself rather than in a shared list. A new card starts
        /// with an empty collection, and removals here change that card's own collection.
        /// </summary>
        public ObservableCollection<JobCardSignature> JobCardSignatures
        {
            get
            {
                return JobCard.JobCardSignature;
            }
            set
            {
                JobCard.JobCardSignature = value;
                OnPropertyChanged("JobCardSignatures");
            }
        }

        /// <summary>
        /// This card's equipment, filtered from JobCardEquipmentFull by PopulateJobCardEquipment;
        /// it is replaced with a new collection on every reload.
        /// </summary>
        ObservableCollection<JobCardEquipment> jobCardEquipment = new ObservableCollection<JobCardEquipment>();
        public ObservableCollection<JobCardEquipment> JobCardEquipment
        {
            get
            {
                return jobCardEquipment;
            }
            set
            {
                jobCardEquipment = value;
                OnPropertyChanged("JobCardEquipment");
            }
        }

        public ObservableCollection<JobCardEquipment> JobCardEquipmentFull
        {
            get
            {
                return LocalRepository.JobCardEquipmentFull;
            }
            set
            {
                LocalRepository.JobCardEquipmentFull = value;
                OnPropertyChanged("JobCardEquipmentFull");
            }
        }

        public ObservableCollection<JobCardImage> JobCardImagesFull
        {
            get
            {
                return LocalRepository.JobCardImagesFull;
            }
            set
            {
                LocalRepository.JobCardImagesFull = value;
                OnPropertyChanged("JobCardImagesFull");
            }
        }

        /// <summary>
        /// Signatures are only removed when the setting ChangesToJobCardDeleteSignatureMobile is
        /// true. Each one is deleted from the data store first and then leaves the local collection.
        /// A failure is logged and the signatures not yet deleted stay in place.
        /// </summary>
        public async Task DeleteJobCardSignatures()
        {
            try
            {
                if (JobCardSignatures != null && App.Settings != null && App.Settings.ChangesToJobCardDeleteSignatureMobile == true)
                {
                    // The loop runs over a ToList snapshot because it removes from
                    // JobCardSignatures; removing from an ObservableCollection while enumerating
                    // it throws.
                    foreach (var jobCardSignature in JobCardSignatures.ToList())
                    {
                        if (jobCardSignature != null)
                        {
                            await ZendeRexDataStore.DeleteJobCardSignatureAsync(jobCardSignature);
                        }
                        // A null entry is removed locally without any data store call.
                        JobCardSignatures.Remove(jobCardSignature);
                    }
                    JobCardSignatures.Clear();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Signatures are cleared before the item is saved, so changing an item invalidates them
        /// when the setting allows it. DeleteJobCardSignatures logs its own failures, so the save
        /// still runs after a failed deletion.
        /// </summary>
        public async Task UpdateJobCardItem(JobCardItem jobCardItem)
        {
            try
            {
                await DeleteJobCardSignatures();
            }
            catch(Exception ex) {
                throw new Exception(ex.Message);
            }
            await ZendeRexDataStore.UpdateJobCardItemAsync(jobCardItem);
        }

        /// <summary>
        /// Like UpdateJobCardItem, this clears signatures first and then adds the new item through
        /// the data store.
        /// </summary>
        public async Task CreateJobCardItem(JobCardItem jobCardItem)
        {
            try
            {
                await DeleteJobCardSignatures();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            await ZendeRexDataStore.AddJobCardItemAsync(jobCardItem);
        }

        /// <summary>
        /// Unlike item and checklist changes, saving an image leaves existing signatures in place.
        /// </summary>
        public async Task UpdateJobCardImage(JobCardImage jobCardImage)
        {
            await ZendeRexDataStore.UpdateJobCardImageAsync(jobCardImage);
        }

        public async Task CreateJobCardImage(JobCardImage jobCardImage)
        {
            await ZendeRexDataStore.AddJobCardImageAsync(jobCardImage);
        }

        public async Task UpdateJobCardNote(JobCardNote jobCardNote)
        {
            await ZendeRexDataStore.UpdateNoteAsync(jobCardNote);
        }
        /// <summary>
        /// After saving, notes are reloaded through the cache and fetch in GetNotes, so
        /// JobCardNotesFull may be replaced after this task has already finished.
        /// </summary>
        public async Task CreateJobCardNote(JobCardNote jobCardNote)
        {
            await ZendeRexDataStore.AddNoteAsync(jobCardNote);
            ExecuteLoadNotesCommand();
        }

        public async Task UpdateJobCardSignature(JobCardSignature jobCardSignature)
        {
            await ZendeRexDataStore.UpdateJobCardSignatureAsync(jobCardSignature);
        }
        /// <summary>
        /// A signature whose Oid is already in the collection is ignored. Otherwise it is added
        /// locally before the store call, so it stays in the collection even if that call throws.
        /// </summary>
        public async Task CreateJobCardSignatureAsync(JobCardSignature jobCardSignature)
        {
            var existingJobCardSignature = JobCardSignatures.Where(j => j.Oid == jobCardSignature.Oid)?.FirstOrDefault();
            if (existingJobCardSignature == null)
            {
                JobCardSignatures.Add(jobCardSignature);
                await ZendeRexDataStore.AddJobCardSignatureAsync(Oid, jobCardSignature);
            }
        }

        /// <summary>
        /// After saving, this card's equipment is refiltered from the shared JobCardEquipmentFull
        /// list; nothing is reloaded from remote here.
        /// </summary>
        public async Task UpdateJobCardEquipmentAsync(JobCardEquipment jobCardEquipment)
        {
            await ZendeRexDataStore.UpdateJobCardEquipmentAsync(jobCardEquipment);
            ExecuteLoadEquipmentCommand();
        }

        /// <summary>
        /// Like the update, this reloads the per-card equipment list from the shared list once the
        /// store call has finished.
        /// </summary>
        public async Task CreateJobCardEquipment(JobCardEquipment jobCardEquipment)
        {
            await ZendeRexDataStore.CreateJobCardEquipmentAsync(jobCardEquipment);
            ExecuteLoadEquipmentCommand();
        }

        /// <summary>
        /// Signatures are handled first, then each checklist item is saved one at a time, then the
        /// checklist itself. An exception from any item save stops the remaining saves, including
        /// the checklist.
        /// </summary>
        public async Task UpdateJobCardChecklistAsync(JobCardChecklist jobCardChecklist)
        {
            await DeleteJobCardSignatures();
            foreach (JobCardChecklistItem jobCardChecklistItem in jobCardChecklist.JobCardChecklistItem)
            {
                await ZendeRexDataStore.UpdateJobCardChecklistItemAsync(jobCardChecklistItem);
            }
            await ZendeRexDataStore.UpdateJobCardChecklistAsync(jobCardChecklist);
        }

        /// <summary>
        /// Keeps only locations that belong to the card's client and whose FullAddress is not an
        /// empty string. With no client set, the list keeps whatever it held before, and any error
        /// is ignored.
        /// </summary>
        private void PopulateLocationList()
        {
            try
            {
                if (JobCard.Client != Guid.Empty)
                {
                    LocationDescriptionList = new ObservableCollection<string>(LocationList.Where(l => l.Client == JobCard.Client && l.FullAddress != string.Empty).Select(l => l.FullAddress));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs only when connected. It fetches this card's checklists from remote and swaps them
        /// in only when the counts differ: three local and three remote keep the local three, while
        /// two local and three remote are replaced by the remote three. Any exception ends the
        /// method with nothing changed after that point.
        /// </summary>
        async Task PopulateJobCardChecklists()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var updatedJobCardChecklistList = new ObservableCollection<JobCardChecklist>(await ZendeRexDataStore.GetRemoteJobCardChecklistsByJobCardAsync(JobCard.Oid));

                    if (updatedJobCardChecklistList.Count != JobCardChecklists.Count)
                    {
                        // JobCardChecklists is a fresh filtered copy, so removing from
                        // JobCardChecklistsFull inside this loop does not disturb the enumeration.
                        foreach (var jobCardChecklist in JobCardChecklists)
                        {
                            JobCardChecklistsFull.Remove(jobCardChecklist);
                        }
                        foreach (var jobCardChecklist in updatedJobCardChecklistList)
                        {
                            JobCardChecklistsFull.Add(jobCardChecklist);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows the same rule as PopulateJobCardChecklists: this runs only online, and local
        /// items are replaced only when the remote count differs from the local count.
        /// </summary>
        async Task PopulateJobCardItems()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var updatedJobCardItemList = new ObservableCollection<JobCardItem>(await ZendeRexDataStore.GetRemoteJobCardItemsByJobCardAsync(JobCard.Oid));

                    if (updatedJobCardItemList.Count != JobCardItems.Count)
                    {
                        // Looping over a filtered copy lets the loop remove rows from
                        // JobCardItemsFull without breaking the enumeration.
                        foreach (var jobCardItem in JobCardItems.OrderBy(j => j.DateTime))
                        {
                            JobCardItemsFull.Remove(jobCardItem);
                        }
                        foreach (var jobCardItem in updatedJobCardItemList)
                        {
                            JobCardItemsFull.Add(jobCardItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the list of choices and the preselected names from the shared lists. It runs once
        /// from the constructor, and the description lists are only appended to and never cleared.
        /// </summary>
        private void PopulateTeamEmployeeList()
        {
            try
            {
                TeamEmployeeList = new ObservableCollection<TeamEmployee>(JobCardTeamEmployeeListFull.Where(l => l.JobCard == JobCard.Oid));
                foreach (Team team in TeamList)
                {
                    if (team.TeamName != null && team.TeamName != string.Empty)
                    {
                        TeamEmployeeDescriptionList.Add(team.TeamName);
                    }
                }
                foreach (Employee employee in EmployeeList)
                {
                    if (employee.FullName != null && employee.FullName != string.Empty)
                    {
                        TeamEmployeeDescriptionList.Add(employee.FullName);
                    }
                }
                // Each row is shown by its team's name when Team is set, and otherwise by its
                // employee's name. A row with neither adds nothing.
                foreach (var item in TeamEmployeeList)
                {
                    if (item.Team != null)
                    {
                        // A team or employee that no longer exists in the lists is skipped, and the
                        // remaining rows are still added.
                        Team team = TeamList.Where(t => t.Oid == item.Team).FirstOrDefault();
                        if (team != null)
                            SelectedTeamEmployeeDescriptionList.Add(team.TeamName);
                    }
                    else if (item.Employee != null)
                    {
                        Employee employee = EmployeeList.Where(t => t.Oid == item.Employee).FirstOrDefault();
                        if (employee != null)
                            SelectedTeamEmployeeDescriptionList.Add(employee.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The busy flag stops re-entry. GetNotes only subscribes and returns, so the flag is
        /// cleared right after subscribing, before any notes arrive.
        /// </summary>
        public void ExecuteLoadNotesCommand()
        {
            if (IsNotesBusy)
                return;
            IsNotesBusy = true;

            try
            {
                GetNotes();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsNotesBusy = false;
            }
        }

        /// <summary>
        /// Akavache's GetAndFetchLatest emits the cached notes under the key jobCardNotes if there
        /// are any, then fetches from remote when the predicate allows it. The predicate receives
        /// the time the entry was cached, so it holds for anything cached before now; for example,
        /// an entry cached ten minutes ago gives ten minutes, which is greater than zero, and a
        /// fetch follows.
        /// </summary>
        public void GetNotes()
        {
            var notes = BlobCache.LocalMachine.GetAndFetchLatest("jobCardNotes",
                ZendeRexDataStore.GetRemoteJobCardNotesAsync,
                offset => DateTimeOffset.Now - offset > TimeSpan.Zero);

            // Each emission, cached or fetched, replaces JobCardNotesFull with a new collection
            // holding notes for all cards. A null result is skipped, and errors go to the empty
            // handler.
            notes.Subscribe(subscribedNotes =>
            {
                if (subscribedNotes == null)
                    return;
                var notesList = new ObservableCollection<JobCardNote>(subscribedNotes);
                JobCardNotesFull = new ObservableCollection<JobCardNote>(notesList);
            }, ex => { });
        }

        /// <summary>
        /// Refilters the shared image list down to this card under the images busy flag; no remote
        /// call is made.
        /// </summary>
        void ExecuteLoadImagesCommand()
        {
            if (IsImagesBusy)
                return;
            IsImagesBusy = true;

            try
            {
                PopulateJobCardImages();
            }
            catch (Exception)
            {
                IsImagesBusy = false;
                return;
            }
            finally
            {
                IsImagesBusy = false;
            }
        }

        /// <summary>
        /// Builds the per-card image list from JobCardImagesFull by matching each image's JobCard
        /// against this card's Oid.
        /// </summary>
        void PopulateJobCardImages()
        {
            JobCardImages = new ObservableCollection<JobCardImage>(JobCardImagesFull.Where(i => i.JobCard == Oid));
        }

        /// <summary>
        /// Refilters this card's equipment from the shared list under the equipment busy flag.
        /// </summary>
        void ExecuteLoadEquipmentCommand()
        {
            if (IsEquipmentBusy)
                return;
            IsEquipmentBusy = true;

            try
            {
                PopulateJobCardEquipment();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsEquipmentBusy = false;
            }
        }

        void ExecuteLoadChecklistsCommand()
        {
            if (IsChecklistsBusy)
                return;
            IsChecklistsBusy = true;

            try
            {
                PopulateJobCardChecklists();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsChecklistsBusy = false;
            }
        }

        void ExecuteLoadItemsCommand()
        {
            if (IsItemsBusy)
                return;
            IsItemsBusy = true;

            try
            {
                PopulateJobCardItems();
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsItemsBusy = false;
            }
        }

        void PopulateJobCardEquipment()
        {
            JobCardEquipment = new ObservableCollection<JobCardEquipment>(JobCardEquipmentFull.Where(i => i.JobCard == Oid));
        }

        /// <summary>
        /// Joins the separate parts. A date plus a time of 14:30 gives that date at 14:30, and any
        /// time of day carried in the date field is dropped by .Date first.
        /// </summary>
        internal void CalculateBookedTime()
        {
            BookedTime = bookedTimeDate.Date.Add(bookedTimeTime);
        }

        /// <summary>
        /// Builds the end the same way from the end date and end time fields, then writes it to the
        /// card through BookedTimeEnd.
        /// </summary>
        internal void CalculateBookedTimeEnd()
        {
            BookedTimeEnd = bookedTimeEndDate.Date.Add(bookedTimeEndTime);
        }

        /// <summary>
        /// Matches the exact FullName and takes the first client; an unknown name changes nothing.
        /// On a match, the client's fields are copied onto the card and the location choices are
        /// rebuilt for that client, while the location already chosen is kept.
        /// </summary>
        public void GetSelectedClient(string FullName)
        {
            var client = ClientList.Where(i => i.FullName == FullName)?.FirstOrDefault();
            if (client != null)
            {
                Client = client.Oid;
                ClientCell = client.Cell;
                ClientCompany = client.Company;
                ClientFirstName = client.FirstName;
                ClientLastName = client.LastName;
                ClientEmail = client.Email;
                PopulateLocationList();
            }
        }

        /// <summary>
        /// Searches every location, not only those of the selected client, by exact FullAddress.
        /// LocationTitle receives the full address, and an unknown address changes nothing.
        /// </summary>
        public void GetSelectedLocation(string Location)
        {
            var location = LocationList.Where(i => i.FullAddress == Location)?.FirstOrDefault();
            if (location != null)
            {
                LocationTitle = location.FullAddress;
                JobCardLocation = location.Oid;
                LocationCity = location.City;
                LocationSuburb = location.Suburb;
                LocationStreet = location.Street;
                LocationName = location.LocationName;
                LocationPostalCode = location.PostalCode;
                LocationGeoCodeAddress = location.GeoCodeAddress;
            }
        }

        /// <summary>
        /// Setting JobType through its property triggers the OnPropertyChanged override, which also
        /// updates JobTypeNavigation.
        /// </summary>
        public void GetSelectedJobType(string JobTypeName)
        {
            var jobType = JobTypeList.Where(i => i.Type == JobTypeName)?.FirstOrDefault();
            if (jobType != null)
            {
                JobType = jobType.Oid;
            }
        }

        /// <summary>
        /// Names are looked up among employees first and then teams, so a team sharing an
        /// employee's name can never be picked. A person or team already linked to this card is not
        /// added twice, and one whose removal is still pending is linked again.
        /// </summary>
        public void AddSelectedTeamEmployee(string teamEmployeeName)
        {
            try
            {
                var employee = EmployeeList.Where(t => t.FullName == teamEmployeeName)?.FirstOrDefault();

                if (employee != null)
                {
                    // The lookup covers this card's rows added or removed during this session too.
                    var jobCardTeamEmployee = JobCardTeamEmployeeListFull.Where(t => t.JobCard == JobCard.Oid && t.Employee == employee.Oid)?.FirstOrDefault();
                    if (jobCardTeamEmployee == null)
                    {
                        jobCardTeamEmployee = new Models.TeamEmployee()
                        {
                            Oid = Guid.NewGuid(),
                            JobCard = JobCard.Oid,
                            Employee = employee.Oid,
                            Operation = ApiOperation.Add
                        };

                        SelectedTeamEmployeeDescriptionList.Add(employee.FullName);
                        LocalRepository.JobCardTeamEmployeeList.Add(jobCardTeamEmployee);
                    }
                    else if (jobCardTeamEmployee.Operation == ApiOperation.Remove)
                    {
                        // Reviving the row keeps its Oid, so the same row is sent as Add again
                        // instead of a second row being created.
                        jobCardTeamEmployee.Operation = ApiOperation.Add;
                        SelectedTeamEmployeeDescriptionList.Add(employee.FullName);
                    }
                }
                else
                {
                    // This branch is reached only when no employee has exactly this name.
                    var team = TeamList.Where(t => t.TeamName == teamEmployeeName)?.FirstOrDefault();

                    if (team != null)
                    {
                        var jobCardTeamEmployee = JobCardTeamEmployeeListFull.Where(t => t.JobCard == JobCard.Oid && t.Team == team.Oid)?.FirstOrDefault();

                        if (jobCardTeamEmployee == null)
                        {
                            jobCardTeamEmployee = new Models.TeamEmployee()
                            {
                                Oid = Guid.NewGuid(),
                                JobCard = JobCard.Oid,
                                Team = team.Oid,
                                Operation = ApiOperation.Add
                            };

                            SelectedTeamEmployeeDescriptionList.Add(team.TeamName);
                            LocalRepository.JobCardTeamEmployeeList.Add(jobCardTeamEmployee);
                        }
                        else if (jobCardTeamEmployee.Operation == ApiOperation.Remove)
                        {
                            jobCardTeamEmployee.Operation = ApiOperation.Add;
                            SelectedTeamEmployeeDescriptionList.Add(team.TeamName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends DisplayConflictAlert through MessagingCenter when another card that shares this
        /// team or employee has a booking overlapping the given card. One message is sent however
        /// many cards clash, and nothing is returned.
        /// </summary>
        public void NotifyIfBookingConflict(TeamEmployee teamEmployee, JobCard jobCard)
        {
            // Matching on both Team and Employee means a team row only finds the same team, and an
            // employee row only finds the same employee. The current job card is left out so a job
            // never clashes with itself, and so are rows whose removal is pending.
            var teamEmployees = LocalRepository.JobCardTeamEmployeeList.Where(t => t.Team == teamEmployee.Team && t.Employee == teamEmployee.Employee && t.JobCard != teamEmployee.JobCard && t.Operation != ApiOperation.Remove);
            var count = teamEmployees.Count();

            // Cards are matched by Oid against the JobCard values of the other rows, so a card
            // missing from JobCardList can never clash.
            var jobCards = LocalRepository.JobCardList.Where(j => teamEmployees.Select(t => t.JobCard).Contains(j.Oid));
            var jobCardsCount = jobCards.Count();

            // There are three clash cases, with end points included: the other card starts inside
            // this one, ends inside it, or spans it. With this card at 10:00 to 11:00, a card at
            // 10:30 to 12:00 clashes by its start and 09:00 to 10:00 clashes by its end touching
            // 10:00. A card at 09:00 to 12:00 clashes by spanning, while 11:30 to 12:00 does not
            // clash.
            var jobCardWithBookingConflict = jobCards.Where(j => ((j.BookedTime >= jobCard.BookedTime && j.BookedTime <= jobCard.BookedTimeEnd) || (j.BookedTimeEnd >= jobCard.BookedTime && j.BookedTimeEnd <= jobCard.BookedTimeEnd) || (j.BookedTime <= jobCard.BookedTime && j.BookedTimeEnd >= jobCard.BookedTimeEnd)))?.FirstOrDefault();
            if (jobCardWithBookingConflict != null)
            {
                MessagingCenter.Send<JobCardDetailViewModel>(this, "DisplayConflictAlert");
            }
        }

        /// <summary>
        /// Mirrors AddSelectedTeamEmployee, searching employees first and then teams. It marks an
        /// existing row Remove, and the name is dropped from the selection. A name that matches
        /// neither an employee nor a team changes nothing, and errors are only logged.
        /// </summary>
        public void RemoveSelectedTeamEmployee(string teamEmployeeName)
        {
            try
            {
                var employee = EmployeeList.Where(t => t.FullName == teamEmployeeName)?.FirstOrDefault();

                if (employee != null)
                {
                    var jobCardTeamEmployee = JobCardTeamEmployeeListFull.Where(t => t.JobCard == JobCard.Oid && t.Employee == employee.Oid)?.FirstOrDefault();

                    if (jobCardTeamEmployee == null)
                    {
                        // When no row exists, a new one is created already marked Remove, so the
                        // shared list holds a row for this link once it has been removed.
                        jobCardTeamEmployee = new Models.TeamEmployee()
                        {
                            Oid = Guid.NewGuid(),
                            JobCard = JobCard.Oid,
                            Employee = employee.Oid,
                            Operation = ApiOperation.Remove
                        };
                        LocalRepository.JobCardTeamEmployeeList.Add(jobCardTeamEmployee);
                    }
                    else
                    {
                        jobCardTeamEmployee.Operation = ApiOperation.Remove;
                    }
                    // ObservableCollection.Remove drops only the first matching name, and a name
                    // that is not in the list is ignored.
                    SelectedTeamEmployeeDescriptionList.Remove(employee.FullName);
                }
                else
                {
                    var team = TeamList.Where(t => t.TeamName == teamEmployeeName)?.FirstOrDefault();

                    if (team != null)
                    {
                        var jobCardTeamEmployee = JobCardTeamEmployeeListFull.Where(t => t.JobCard == JobCard.Oid && t.Team == team.Oid)?.FirstOrDefault();
                        if (jobCardTeamEmployee == null)
                        {
                            jobCardTeamEmployee = new Models.TeamEmployee()
                            {
                                Oid = Guid.NewGuid(),
                                JobCard = JobCard.Oid,
                                Team = team.Oid,
                                Operation = ApiOperation.Remove
                            };
                            LocalRepository.JobCardTeamEmployeeList.Add(jobCardTeamEmployee);
                        }
                        else
                        {
                            jobCardTeamEmployee.Operation = ApiOperation.Remove;
                        }

                        SelectedTeamEmployeeDescriptionList.Remove(team.TeamName);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// An unknown description falls back to the default status, and if there is no default the
        /// card keeps its status. Only JobCard.Status changes; StatusDescription is left as it was.
        /// </summary>
        public void GetSelectedStatus(string Status)
        {
            var status = StatusList.Where(i => i.StatusDescription == Status)?.FirstOrDefault();
            if (status == null)
            {
                status = StatusList.Where(i => i.IsDefault == true)?.FirstOrDefault();
            }
            if (status != null)
            {
                JobCard.Status = status.Oid;
            }
        }

        /// <summary>
        /// Geocodes LocationGeoCodeAddress with Xamarin.Essentials and opens the device map at the
        /// first result in transit mode; no result does nothing. FeatureNotSupportedException,
        /// raised where the feature is unavailable, and every other error are only logged.
        /// </summary>
        public async Task Navigate()
        {
            try
            {
                var locations = await Geocoding.GetLocationsAsync(LocationGeoCodeAddress);

                var location = locations?.FirstOrDefault();
                if (location != null)
                {
                    var options = new MapLaunchOptions
                    {
                        NavigationMode = NavigationMode.Transit
                    };
                    await Map.OpenAsync(location, options);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Crashes.TrackError(fnsEx);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Only a card in a completed status is checked. It fails if any of its checklists has a
        /// status that is not completed or is missing from StatusList, while a card that is not
        /// completed, or a completed one without checklists, passes.
        /// </summary>
        public bool ValidateChecklists()
        {
            if (this.StatusCompleted)
            {
                var checklistsForJobCard = LocalRepository.JobCardChecklistsFull.Where(c => c.JobCard == JobCard.Oid);

                foreach (JobCardChecklist jobCardCheckList in checklistsForJobCard)
                {
                    if (!IsStatusCompleted(jobCardCheckList.Status))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A status Oid that is not in StatusList counts as not completed.
        /// </summary>
        private bool IsStatusCompleted(Guid statusOid)
        {
            if (LocalRepository.StatusList.Where(s => s.Oid == statusOid)?.FirstOrDefault() != null)
            {
                return LocalRepository.StatusList.Where(s => s.Oid == statusOid).FirstOrDefault().IsCompleted.Value;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every notification from this class passes through here. A change to JobType also
        /// refreshes JobTypeNavigation, whose setter calls back in under its own name, so base sees
        /// JobTypeNavigation before JobType. A Guid.Empty job type leaves the navigation unchanged,
        /// while a null job type finds no match and sets it to null.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (propertyName == "JobType")
            {
                if (JobCard.JobType != Guid.Empty)
                {
                    JobTypeNavigation = JobTypeList.Where(i => i.Oid == JobCard.JobType)?.FirstOrDefault();
                }
            }
            base.OnPropertyChanged(propertyName);
        }
    }
}
