using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Editing model for one checklist on a job card: its status and the answers to its items.
    /// </summary>
    public class JobCardChecklistDetailViewModel : BaseViewModel
    {
        public JobCardChecklist JobCardChecklist { get; set; }
        public bool IsNewItem { get; set; }

        public JobCardChecklistDetailViewModel(JobCardChecklist jobCardChecklist = null)
        {
            IsNewItem = jobCardChecklist == null;

            Title = IsNewItem ? "Add checklist" : "Edit checklist";
            if (jobCardChecklist == null)
            {
                JobCardChecklist = new JobCardChecklist()
                {
                    Oid = Guid.NewGuid()
                };
            }
            else
                JobCardChecklist = jobCardChecklist;
        }

        /// <summary>
        /// The checklist's own item collection, which is what an update sends.
        /// </summary>
        public ICollection<JobCardChecklistItem> JobCardChecklistItems
        {
            get { return JobCardChecklist.JobCardChecklistItem; }
            set
            {
                JobCardChecklist.JobCardChecklistItem = value;
                OnPropertyChanged("JobCardChecklistItems");
            }
        }

        public ObservableCollection<string> StatusDescriptionList
        {
            get { return LocalRepository.StatusDescriptionList; }
        }

        /// <summary>
        /// The description of the checklist's status, which the status picker shows.
        /// </summary>
        public string StatusDescription
        {
            get { return LocalRepository.StatusList.Where(s => s.Oid == JobCardChecklist.Status).Select(s => s.StatusDescription).FirstOrDefault(); }
        }

        /// <summary>
        /// An unknown description falls back to the default status. If there is no default either,
        /// the status is left unchanged.
        /// </summary>
        public void GetSelectedStatus(string Status)
        {
            var status = LocalRepository.StatusList.Where(i => i.StatusDescription == Status)?.FirstOrDefault();
            if (status == null)
            {
                status = LocalRepository.StatusList.Where(i => i.IsDefault == true)?.FirstOrDefault();
            }
            if (status != null)
            {
                JobCardChecklist.Status = status.Oid;
            }
        }
    }
}
