/*
 * A photo for a job card, stored as bytes in Image; ImageStream is a JsonIgnore display source.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorsaTo.Models
{
    public class JobCardImage
    {
        ImageSource imageStream;

        public Guid Oid { get; set; }
        public Guid JobCard { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Description { get; set; }
        public byte[] Image { get; set; }

        [JsonIgnore]
        public ImageSource ImageStream
        {
            // Returns a source that was set first. Otherwise null or empty bytes give null, and
            // any other bytes give a new source on each get.
            get => imageStream ?? (Image == null || Image.Length == 0 ? null : ImageSource.FromStream(() => new MemoryStream(Image)));
            set => imageStream = value;
        }
    }
}
