/*
 * A job card as read from and sent through IZendeRexDataStore. It holds a status with its color
 * number, booking and due times, client and location details copied into flat fields, and optional
 * location and job type navigation objects. It also holds notes, resolution and opened state. Its
 * signature and note collections start empty rather than null. The JsonIgnore properties are
 * derived for display and stay out of the JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorsaTo.Models
{
    public class JobCard
    {
        public Guid Oid { get; set; }
        public string JobCardNumber { get; set; }
        public Guid User { get; set; }
        public Guid Status { get; set; }
        public string StatusDescription { get; set; }
        public int StatusColor { get; set; }
        public DateTime? DateTimeStatusUpdated { get; set; }
        public DateTime? DateOfIssue { get; set; }
        public DateTime BookedTime { get; set; }
        public DateTime BookedTimeEnd { get; set; }
        public DateTime? DueDate { get; set; }
        public Guid Client { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public string ClientCompany { get; set; }
        public string ClientEmail { get; set; }
        public string ClientCell { get; set; }
        public Guid? JobCardLocation { get; set; }
        public Location JobCardLocationNavigation { get; set; }
        public Guid? JobType { get; set; }
        public JobType JobTypeNavigation { get; set; }
        public string LocationLocationName { get; set; }
        public string LocationStreet { get; set; }
        public string LocationSuburb { get; set; }
        public string LocationCity { get; set; }
        public string LocationPostalCode { get; set; }
        public string LocationTitle { get; set; }
        public string LocationFullAddress { get; set; }
        public string LocationGeoCodeAddress { get; set; }
        public string ReferenceNumber { get; set; }
        public string PolicyNumber { get; set; }
        public string Notes { get; set; }
        public string Resolution { get; set; }
        public string AssignedToPersistent { get; set; }
        public string DefaultEquipmentSerial { get; set; }
        public bool DeleteSignature { get; set; }
        public bool Opened { get; set; }
        public ObservableCollection<JobCardSignature> JobCardSignature { get; set; } = new ObservableCollection<JobCardSignature>();
        public ObservableCollection<JobCardNote> JobCardNote { get; set; } = new ObservableCollection<JobCardNote>();

        /// <summary>
        /// Joins the job card number and the client name with " - " and skips blank parts. A
        /// company that isn't blank wins over the person's name. For example, number "JC-7" with a
        /// blank company and names "X" and "Y" gives "JC-7 - X Y". With only the number set the
        /// result is "JC-7", and with nothing set it is an empty string.
        /// </summary>
        [JsonIgnore]
        public string Title => string.Join(" - ", new[] { JobCardNumber, string.IsNullOrWhiteSpace(ClientCompany) ? $"{ClientFirstName} {ClientLastName}".Trim() : ClientCompany }.Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>
        /// Null when no JobTypeNavigation is loaded, as well as when its Type is null.
        /// </summary>
        [JsonIgnore]
        public string JobTypeTitle => JobTypeNavigation?.Type;

        /// <summary>
        /// Zero maps to Transparent. Any other value has its bits read as an ARGB uint, so
        /// -16777216 becomes 0xFF000000, which is opaque black.
        /// </summary>
        [JsonIgnore]
        public Color ColorName => StatusColor == 0 ? Color.Transparent : Color.FromUint((uint)StatusColor);

        /// <summary>
        /// Action text: "Finish" once the card is Opened, "Start" before that.
        /// </summary>
        [JsonIgnore]
        public string OpenedStatus => Opened ? "Finish" : "Start";
    }
}
