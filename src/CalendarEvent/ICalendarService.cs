/*
 * Declares the asynchronous operations on calendar events, each scoped by an application id. They
 * cover fetching one event, listing events by attendee, owner, user list, month, time window or
 * text filter, saving, and deleting with a reason. They also cover finding which users in a group
 * are busy and which start times are free for the whole group.
 */
using GALREVAN.BaseService.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business.CalendarEvent
{
    public interface ICalendarService
    {
        Task<Entities.CalendarEvent> Get(Guid applicationId, Guid id);

        Task<IList<Entities.CalendarEvent>> ListByAttendeeMonth(Guid applicationId, Guid attendeeId, int year, int month);

        Task<IList<Entities.CalendarEvent>> ListByAttendee(Guid applicationId, Guid attendeeId, DateTime start, DateTime end);

        Task<IList<Entities.CalendarEvent>> ListByOwnerMonth(Guid applicationId, Guid? ownerId, int year, int month);

        Task<IList<Entities.CalendarEvent>> ListByOwnerDays(Guid applicationId, Guid? ownerId, DateTime start, DateTime end);

        Task<IList<Entities.CalendarEvent>> ListByListOfUser(Guid applicationId, List<Guid> listOfUser, DateTime start, DateTime end);

        Task<Entities.CalendarEvent> Save(Entities.CalendarEvent calendarEvent);

        Task<Entities.CalendarEvent> Delete(Guid applicationId, Guid id, string deleteReason);

        /// <summary>
        /// eventId names an event to leave out of the busy check. The result holds those ids from
        /// dataUsers that already have something in the window.
        /// </summary>
        Task<IList<Guid>> ListBusyByListOfUser(Guid applicationId, Guid eventId, List<Guid> dataUsers, DateTime start, DateTime end);

        /// <summary>
        /// Returns the free hour starts that are common to all the users.
        /// </summary>
        Task<IList<DateTime>> SuggestionTimeByListOfUsers(Guid applicationId, List<Guid> dataUsers, DateTime start, DateTime end);

        Task<IList<Entities.CalendarEvent>> ListByFilter(Guid applicationId, string title, string location, string attendees);
    }
}
