/*
 * Backs an add-or-edit screen for one piece of equipment on a job card. It wraps a
 * JobCardEquipment and exposes its fields as properties that write through to the model and raise
 * change notifications. Construction sets the client first, then builds the equipment descriptions
 * for that client and the fault type descriptions, then creates or adopts the model. The user's
 * picks come back as display strings through GetSelectedEquipment and GetSelectedFaultType, which
 * find the matching record in LocalRepository and store its Oid on the model.
 */
using TorsaTo.Helpers;
using TorsaTo.Models;
using TorsaTo.Services;
using TorsaTo.Views;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class JobCardEquipmentDetailViewModel : BaseViewModel
    {
        JobCardEquipment jobCardEquipment;
        /// <summary>
        /// Reads and writes go straight to LocalRepository.EquipmentList, so assigning here
        /// replaces the repository's list, not a list held by this view model; FaultTypeList below
        /// works the same way.
        /// </summary>
        public ObservableCollection<Equipment> EquipmentList
        {
            get { return LocalRepository.EquipmentList; }
            set { LocalRepository.EquipmentList = value; }
        }
        /// <summary>
        /// Starts empty, so if PopulateEquipmentList fails the bound list is empty rather than
        /// null. Its setter raises no change notification; the list is filled during construction.
        /// </summary>
        ObservableCollection<string> equipmentDescriptionList = new ObservableCollection<string>();
        public ObservableCollection<string> EquipmentDescriptionList
        {
            get { return equipmentDescriptionList; }
            set
            {
                equipmentDescriptionList = value;
            }
        }
        public ObservableCollection<FaultType> FaultTypeList
        {
            get { return LocalRepository.FaultTypeList; }
            set
            {
                LocalRepository.FaultTypeList = value;
            }
        }
        ObservableCollection<string> faultTypeDescriptionList = new ObservableCollection<string>();
        public ObservableCollection<string> FaultTypeDescriptionList
        {
            get { return faultTypeDescriptionList; }
            set
            {
                faultTypeDescriptionList = value;
            }
        }

        public JobCardEquipment JobCardEquipment
        {
            get { return jobCardEquipment; }
            set
            {
                jobCardEquipment = value;
                OnPropertyChanged("JobCardEquipment");
            }
        }

        public bool IsNewEquipment { get; set; }
        /// <summary>
        /// These forwarding properties read and write JobCardEquipment directly, so they depend on
        /// the model being set, which both constructors do before returning.
        /// </summary>
        public Guid JobCard
        {
            get { return JobCardEquipment.JobCard; }
            set
            {
                JobCardEquipment.JobCard = value;
                OnPropertyChanged("JobCard");
            }
        }
        public Guid Equipment
        {
            get { return JobCardEquipment.Equipment; }
            set
            {
                JobCardEquipment.Equipment = value;
                OnPropertyChanged("Equipment");
            }
        }
        public string SerialNumber
        {
            get { return JobCardEquipment.SerialNumber; }
            set
            {
                JobCardEquipment.SerialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }
        public string RepairsDone
        {
            get { return JobCardEquipment.RepairsDone; }
            set
            {
                JobCardEquipment.RepairsDone = value;
                OnPropertyChanged("RepairsDone");
            }
        }
        public string FaultDescription
        {
            get { return JobCardEquipment.FaultDescription; }
            set
            {
                JobCardEquipment.FaultDescription = value;
                OnPropertyChanged("FaultDescription");
            }
        }
        public string Code
        {
            get { return JobCardEquipment.Code; }
            set
            {
                JobCardEquipment.Code = value;
                OnPropertyChanged("Code");
            }
        }

        public DateTime? DateBookedIn
        {
            get { return JobCardEquipment.DateBookedIn; }
            set
            {
                JobCardEquipment.DateBookedIn = value;
                OnPropertyChanged("DateBookedIn");
            }
        }

        public DateTime? DateReturned
        {
            get { return JobCardEquipment.DateReturned; }
            set
            {
                JobCardEquipment.DateReturned = value;
                OnPropertyChanged("DateReturned");
            }
        }

        /// <summary>
        /// The getter drops the time of day, so a stored 14:30 reads back as 00:00 on the same day.
        /// The setter stores the value as given through DateReturned, which raises both
        /// DateReturned and DateReturnedDate.
        /// </summary>
        public DateTime? DateReturnedDate
        {
            get
            {
                return DateReturned?.Date;
            }
            set
            {
                DateReturned = value;
                OnPropertyChanged("DateReturnedDate");
            }
        }


        /// <summary>
        /// Same pattern as DateReturnedDate, over DateBookedIn.
        /// </summary>
        public DateTime? DateBookedDate
        {
            get
            {
                return DateBookedIn?.Date;
            }
            set
            {
                DateBookedIn = value;
                OnPropertyChanged("DateBookedDate");
            }
        }

        /// <summary>
        /// Stays Guid.Empty unless a job card is passed in; it filters both the description list
        /// and GetSelectedEquipment.
        /// </summary>
        public Guid ClientOid { get; set; }
        public string FaultTypeDescription
        {
            get {
                try
                {
                    FaultType faultType = new FaultType();

                    // With no fault type stored, this shows the first fault type that has a Fault
                    // text; otherwise it shows the one whose Oid matches.
                    if (this.JobCardEquipment.FaultType == null || this.JobCardEquipment.FaultType == Guid.Empty)
                        faultType = FaultTypeList.Where(i => i.Fault != null).FirstOrDefault();
                    else
                        faultType = FaultTypeList.Where(i => i.Oid == this.JobCardEquipment.FaultType).FirstOrDefault();

                    return faultType.Fault;
                }
                catch (Exception err)
                {
                    // Any exception in the lookup, including when no fault type is found, is
                    // reported to App Center through Crashes.TrackError and yields an empty
                    // string.
                    Crashes.TrackError(err);
                    return "";
                }
            }
        }
        /// <summary>
        /// ClientOid must be set before PopulateEquipmentList, because that list is filtered by
        /// client. Without a job card, ClientOid stays Guid.Empty and new equipment is linked to no
        /// job card (Guid.Empty).
        /// </summary>
        public JobCardEquipmentDetailViewModel(JobCardEquipment jobCardEquipment = null, JobCard jobCard = null)
        {
            IsNewEquipment = jobCardEquipment == null;
            if (jobCard != null)
            {
                ClientOid = jobCard.Client;
            }
            PopulateEquipmentList();
            PopulateFaultTypeList();

            Title = IsNewEquipment ? "Add Equipment" : "Edit Equipment";
            if (jobCardEquipment == null)
            {
                // New equipment gets a fresh Oid, and both dates are set to the current local
                // time.
                this.JobCardEquipment = new JobCardEquipment()
                {
                    Oid = Guid.NewGuid(),
                    DateBookedIn = DateTime.Now,
                    DateReturned = DateTime.Now,
                    JobCard = jobCard?.Oid ?? Guid.Empty,
                };
            }
            else
                JobCardEquipment = jobCardEquipment;
        }

        /// <summary>
        /// Always creates new equipment for the given card. ClientOid comes from the card before
        /// the lists are built, and the new record is linked to jobCard.Oid.
        /// </summary>
        public JobCardEquipmentDetailViewModel(JobCard jobCard)
        {
            IsNewEquipment = true;
            if (jobCard != null)
            {
                ClientOid = jobCard.Client;
            }
            PopulateEquipmentList();
            PopulateFaultTypeList();

            Title = IsNewEquipment ? "Add Equipment" : "Edit Equipment";
            this.JobCardEquipment = new JobCardEquipment()
            {
                Oid = Guid.NewGuid(),
                DateBookedIn = DateTime.Now,
                DateReturned = DateTime.Now,
                JobCard = jobCard.Oid,
            };
        }


        /// <summary>
        /// Lists the descriptions of equipment whose Client equals ClientOid, in repository order,
        /// keeping duplicates. Any exception is swallowed, which leaves the previous list
        /// (initially empty) in place.
        /// </summary>
        void PopulateEquipmentList()
        {
            try
            {
                EquipmentDescriptionList = new ObservableCollection<string>(LocalRepository.EquipmentList.Where(c => c.Client == this.ClientOid).Select(c => c.Description));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lists every fault type's Fault text, unfiltered and in repository order. Failures are
        /// swallowed as in PopulateEquipmentList.
        /// </summary>
        void PopulateFaultTypeList()
        {
            try
            {
                FaultTypeDescriptionList = new ObservableCollection<string>(LocalRepository.FaultTypeList.Select(c => c.Fault));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Matches on description among this card's client's equipment, the list that is offered,
        /// so when that client's descriptions are duplicated the first match wins. An unmatched
        /// description leaves Equipment unchanged.
        /// </summary>
        public void GetSelectedEquipment(string Description)
        {
            var selectedItem = LocalRepository.EquipmentList.Where(i => i.Client == this.ClientOid && i.Description == Description).FirstOrDefault();

            if (selectedItem != null)
            {
                Description = selectedItem.Description;
                // Goes through the Equipment property so the change is announced; only the Oid is
                // stored.
                Equipment = selectedItem.Oid;
            }
        }
        /// <summary>
        /// Takes the first fault type whose Fault equals the given text, across all fault types; no
        /// match leaves FaultType unchanged. The Oid is written straight to the model, so no change
        /// notification is raised for it or for FaultTypeDescription.
        /// </summary>
        public void GetSelectedFaultType(string Fault)
        {
            var selectedItem = LocalRepository.FaultTypeList.Where(i => i.Fault == Fault).FirstOrDefault();

            if (selectedItem != null)
            {
                this.JobCardEquipment.FaultType = selectedItem.Oid;
            }
        }
    }
}
