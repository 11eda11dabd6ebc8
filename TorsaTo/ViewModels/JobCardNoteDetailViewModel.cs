using TorsaTo.Models;
using TorsaTo.Services;
using System;
using System.Linq;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Editing model for one note on a job card.
    /// </summary>
    public class JobCardNoteDetailViewModel : BaseViewModel
    {
        public JobCardNote JobCardNote { get; set; }
        public bool IsNewNote { get; set; }

        /// <summary>
        /// A new note made by this constructor has no JobCard set, so the caller must assign one.
        /// </summary>
        public JobCardNoteDetailViewModel(JobCardNote jobCardNote = null)
        {
            IsNewNote = jobCardNote == null;

            Title = IsNewNote ? "Add note" : "Edit note";
            if (jobCardNote == null)
            {
                JobCardNote = NewNote(Guid.Empty, "");
            }
            else
                JobCardNote = jobCardNote;
        }

        /// <summary>
        /// New note on the given card, written now by the signed-in user; jobCard must not be
        /// null. The optional text keeps a call with a bare null on the other constructor.
        /// </summary>
        public JobCardNoteDetailViewModel(JobCard jobCard, string description = "")
        {
            IsNewNote = true;

            Title = IsNewNote ? "Add note" : "Edit note";
            JobCardNote = NewNote(jobCard.Oid, description);
        }

        /// <summary>
        /// Each new note gets its own Oid, because notes with the same Oid are dropped as
        /// repeats. The author's name is the signed-in user's employee name, when there is one.
        /// </summary>
        private static JobCardNote NewNote(Guid jobCard, string description)
        {
            Guid? user = App.CurrentUser?.Oid;
            return new JobCardNote()
            {
                Oid = Guid.NewGuid(),
                JobCard = jobCard,
                DateTime = DateTime.Now,
                Description = description,
                UserDisplayName = LocalRepository.EmployeeList.Where(e => e.Oid == user).Select(e => e.FullName).FirstOrDefault()
            };
        }

        public string Description
        {
            get { return JobCardNote.Description; }
            set
            {
                JobCardNote.Description = value;
                OnPropertyChanged("Description");
            }
        }
        public DateTime DateTime
        {
            get { return JobCardNote.DateTime; }
        }
        public string UserDisplayName
        {
            get { return JobCardNote.UserDisplayName; }
        }
    }
}
