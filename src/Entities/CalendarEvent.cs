using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.BaseService.Entities
{
    public class CalendarEvent
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid? OwnerId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Location { get; set; }
        public string? Language { get; set; }
        public string? Guest { get; set; }
        public Guid? ObjectId { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectInfo { get; set; }
        /// <summary>
        /// The attendee ids, separated by commas.
        /// </summary>
        public string Attendees { get; set; } = string.Empty;
        /// <summary>
        /// The ids of Attendees as a list; setting it rewrites Attendees.
        /// </summary>
        [NotMapped]
        public List<string> AttendeesList
        {
            get => Attendees.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            set => Attendees = string.Join(",", value ?? new List<string>());
        }
        public string? AttendeesInfo { get; set; }
        [NotMapped]
        public object? AttendeesInfoObj { get; set; }
        public string? EventDetail { get; set; }
        [NotMapped]
        public object? EventDetailObject { get; set; }
        /// <summary>
        /// Stored as JSON text in one column.
        /// </summary>
        public List<EventHistory> EventHistoriesObject { get; set; } = new List<EventHistory>();
        public string? ICalString { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string? RRULE { get; set; }
        public DateTime? StartRecurrence { get; set; }
        public DateTime? EndRecurrence { get; set; }
        public bool IsDeleted { get; set; }
        public string? DeletedReason { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }

    public class EventHistory
    {
        public DateTime ModifiedDate { get; set; }
        public string? ModifiedUser { get; set; }
        public string? Actions { get; set; }
    }
}
