/*
 * Holds one JobCardImage for an add-or-edit image screen and exposes its fields as properties that
 * write through to that model and raise change notifications. An existing image is wrapped as it
 * is; otherwise a new one is created with a fresh Oid and the current time.
 */
using TorsaTo.Models;
using System;
using Xamarin.Forms;

namespace TorsaTo.ViewModels
{
    public class JobCardImageDetailViewModel : BaseViewModel
    {
        public JobCardImage JobCardImage { get; set; }
        public bool IsNewImage { get; set; }

        public JobCardImageDetailViewModel(JobCardImage jobCardImage = null)
        {
            IsNewImage = jobCardImage == null;

            Title = IsNewImage ? "Add image" : "Edit image";
            if (jobCardImage == null)
            {
                // With no image given, Image starts as an empty array and JobCard is not set here.
                JobCardImage = new JobCardImage()
                {
                    Oid = Guid.NewGuid(),
                    TimeStamp = DateTime.Now,
                    Image = new byte[] { }
                };
            }
            else
                JobCardImage = jobCardImage;
        }

        /// <summary>
        /// Always a new image linked to the given card, with a nine-byte initial Image and an empty
        /// Description.
        /// </summary>
        public JobCardImageDetailViewModel(JobCard jobCard)
        {
            IsNewImage = true;

            Title = IsNewImage ? "Add image" : "Edit image";
            JobCardImage = new JobCardImage()
            {
                Oid = Guid.NewGuid(),
                TimeStamp = DateTime.Now,
                Image = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 },
                JobCard = jobCard.Oid,
                Description = ""
            };
        }

        public Guid JobCard
        {
            get { return JobCardImage.JobCard; }
            set
            {
                JobCardImage.JobCard = value;
                OnPropertyChanged("JobCard");
            }
        }
        public byte[] Image
        {
            get { return JobCardImage.Image; }
            set
            {
                JobCardImage.Image = value;
                OnPropertyChanged("Image");
            }
        }
        /// <summary>
        /// Image and ImageStream are separate model members, and each setter announces only its own
        /// name.
        /// </summary>
        public ImageSource ImageStream
        {
            get { return JobCardImage.ImageStream; }
            set
            {
                JobCardImage.ImageStream = value;
                OnPropertyChanged("ImageStream");
            }
        }
        public string Description
        {
            get { return JobCardImage.Description; }
            set
            {
                JobCardImage.Description = value;
                OnPropertyChanged("Description");
            }
        }        
    }
}
