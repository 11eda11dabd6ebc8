using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Starts or finishes the signed-in user's time log on a job card. With no open log a new one
    /// is started; an open log is finished.
    /// </summary>
    public class JobCardTimeLogDetailViewModel : BaseViewModel
    {
        public JobCardTimeLog JobCardTimeLog { get; set; }
        public bool IsNewItem { get; set; }

        /// <summary>
        /// A started log is in progress from now, in the card's current status. A finished log
        /// keeps the card's status unless another end status is picked; it is marked finished, on
        /// the log in the shared list, only when the finish is saved.
        /// </summary>
        public JobCardTimeLogDetailViewModel(JobCard jobCard, JobCardTimeLog openTimeLog = null)
        {
            IsNewItem = openTimeLog == null;

            Title = IsNewItem ? "Start time log" : "Finish time log";
            if (openTimeLog == null)
            {
                JobCardTimeLog = new JobCardTimeLog()
                {
                    Oid = Guid.NewGuid(),
                    JobCard = jobCard.Oid,
                    User = App.CurrentUser.Oid,
                    Status = jobCard.Status,
                    InProgress = true,
                    StartDate = DateTime.Now
                };
            }
            else
            {
                JobCardTimeLog = openTimeLog;
                JobCardTimeLog.EndStatus = jobCard.Status;
            }
        }

        public ObservableCollection<string> StatusDescriptionList
        {
            get { return LocalRepository.StatusDescriptionList; }
        }

        /// <summary>
        /// Statuses are matched by their text; an unknown text changes nothing.
        /// </summary>
        public void UpdateSelectedStatus(string Status)
        {
            var status = LocalRepository.StatusList.Where(s => s.StatusDescription == Status).FirstOrDefault();
            if (status != null)
            {
                JobCardTimeLog.Status = status.Oid;
            }
        }

        public void UpdateSelectedEndStatus(string Status)
        {
            var status = LocalRepository.StatusList.Where(s => s.StatusDescription == Status).FirstOrDefault();
            if (status != null)
            {
                JobCardTimeLog.EndStatus = status.Oid;
            }
        }
    }
}
