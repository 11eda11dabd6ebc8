using TorsaTo.Models;
using System;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    /// <summary>
    /// Editing model for one signature on a job card: the signer's name and the drawn image.
    /// </summary>
    public class JobCardSignatureDetailViewModel : BaseViewModel
    {
        public JobCardSignature JobCardSignature { get; set; }
        public bool IsNewSignature { get; set; }

        /// <summary>
        /// A new signature made by this constructor has no JobCard set, so the caller must assign
        /// one.
        /// </summary>
        public JobCardSignatureDetailViewModel(JobCardSignature jobCardSignature = null)
        {
            IsNewSignature = jobCardSignature == null;

            Title = IsNewSignature ? "Add signature" : "Edit signature";
            if (jobCardSignature == null)
            {
                JobCardSignature = new JobCardSignature()
                {
                    Oid = Guid.NewGuid(),
                    Image = new byte[] { }
                };
            }
            else
                JobCardSignature = jobCardSignature;
        }

        /// <summary>
        /// New signature on the given card; jobCard must not be null. The optional name keeps a
        /// call with a bare null on the other constructor.
        /// </summary>
        public JobCardSignatureDetailViewModel(JobCard jobCard, string description = "")
        {
            IsNewSignature = true;

            Title = IsNewSignature ? "Add signature" : "Edit signature";
            JobCardSignature = new JobCardSignature()
            {
                Oid = Guid.NewGuid(),
                JobCard = jobCard.Oid,
                Image = new byte[] { },
                Description = description
            };
        }

        public byte[] Image
        {
            get { return JobCardSignature.Image; }
            set
            {
                JobCardSignature.Image = value;
                OnPropertyChanged("Image");
            }
        }
        public ImageSource ImageStream
        {
            get { return JobCardSignature.ImageStream; }
            set
            {
                JobCardSignature.ImageStream = value;
                OnPropertyChanged("ImageStream");
            }
        }
        [Required(ErrorMessage = "Full name is required")]
        public string Description
        {
            get { return JobCardSignature.Description; }
            set
            {
                JobCardSignature.Description = value;
                OnPropertyChanged("Description");
            }
        }
    }
}
