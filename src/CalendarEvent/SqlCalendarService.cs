/*
 * Stores calendar events with Entity Framework and answers time-window queries over them. Ical.Net
 * expands recurring series, and Itenso.TimePeriod finds shared free time. The window queries all
 * go through ListByAppAndTime, which loads the application's non-deleted events that overlap the
 * window and returns single events followed by one copy per recurrence occurrence. Callers then
 * filter those lists in memory by owner, attendee or user list. Save and Delete write through the
 * DbContext and then invalidate the cache that Get fills per event id. On save, a recurring event
 * gets StartRecurrence and EndRecurrence from its RRULE, and the window query matches the series
 * by that span.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Itenso.TimePeriod;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business.CalendarEvent
{
    public class SqlCalendarService : ICalendarService
    {
        
        /// <summary>
        /// Starts every cache key this class builds, both the per-event key and the master pattern
        /// that clears them all.
        /// </summary>
        private const string CachePrefix = "Calendar";

        private readonly BaseServiceDbContext _dataContext;
        /// <summary>
        /// Backs Get per event id and is cleared after every successful save or delete.
        /// </summary>
        private readonly ICacheService _cacheService;

        public SqlCalendarService(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<Entities.CalendarEvent> Get(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            // Results are cached per event id only, so the cached event's application is checked
            // before it is returned.
            var calendarEvent = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.CalendarEvents
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id && x.IsDeleted == false);
            });
            return calendarEvent?.ApplicationId == applicationId ? calendarEvent : null;
        }

        public async Task<IList<Entities.CalendarEvent>> ListByAttendeeMonth(Guid applicationId, Guid attendeeId, int year, int month)
        {
            var start = new DateTime(year, month, 1);
            // The window runs from midnight on the first of the month to one millisecond before
            // the next month starts; for month 12, AddMonths rolls into the next year, so the end
            // is the last millisecond of the 31st. A month outside 1..12 makes the DateTime
            // constructor throw.
            var end = new DateTime(year, month, 1).AddMonths(1).AddMilliseconds(-1);
            return await ListByAttendee(applicationId, attendeeId, start, end);
        }

        public async Task<IList<Entities.CalendarEvent>> ListByAttendee(Guid applicationId, Guid attendeeId, DateTime start, DateTime end)
        {
            var listInRange = await ListByAppAndTime(applicationId, start, end);
            // Each single event and each expanded occurrence is kept if the attendee owns it or if
            // the id's ToString form is found by Contains in Attendees, so both sides must use the
            // same Guid text format.
            var result = listInRange.Where(x => ((x.OwnerId != null && x.OwnerId == attendeeId) || x.Attendees.Contains(attendeeId.ToString()))).ToList();
            
            return result;
        }

        public async Task<IList<Entities.CalendarEvent>> ListByOwnerDays(Guid applicationId, Guid? ownerId, DateTime start, DateTime end)
        {
            try
            {
                var listInRange = await ListByAppAndTime(applicationId, start, end);
                // With ownerId null every event in the window is returned; otherwise only events
                // whose OwnerId equals it are returned.
                var result = listInRange.Where(x => x.OwnerId.Equals(ownerId) || !ownerId.HasValue).ToList();
                
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<IList<Entities.CalendarEvent>> ListByOwnerMonth(Guid applicationId, Guid? ownerId, int year, int month)
        {
            var start = new DateTime(year, month, 1);
            // Same month window as ListByAttendeeMonth, with ownerId passed through unchanged, so
            // null lists every owner.
            var end = new DateTime(year, month, 1).AddMonths(1).AddMilliseconds(-1);
            return await ListByOwnerDays(applicationId, ownerId, start, end);
        }

        public async Task<Entities.CalendarEvent> Save(Entities.CalendarEvent calendarEvent)
        {
            if (calendarEvent.Id == Guid.Empty) //Add new
            {
                // The generated Id is written onto the object passed in, which is what Save
                // returns and what the cache is cleared for.
                calendarEvent.Id = Guid.NewGuid();

                // For a recurring event, the series starts at its own StartTime and ends where the
                // RRULE says. These two fields are what ListByAppAndTime compares with a window,
                // and a bad rule throws here before anything is added.
                if (!string.IsNullOrEmpty(calendarEvent.RRULE))
                {
                    calendarEvent.StartRecurrence = calendarEvent.StartTime;
                    calendarEvent.EndRecurrence = GetEndRecurrenceDate(calendarEvent);
                }

                calendarEvent.IsDeleted = false;
                // Any history sent with a new event is replaced by a single creation entry,
                // stamped with local time and the creator's id.
                calendarEvent.EventHistoriesObject = new List<EventHistory>();
                calendarEvent.EventHistoriesObject.Add(new EventHistory
                {
                    ModifiedDate = DateTime.Now,
                    ModifiedUser = calendarEvent.CreatedByUserId.ToString(),
                    Actions = $"The event \"{calendarEvent.Title}\" was created at {DateTime.Now}."
                });

                await _dataContext.CalendarEvents.AddAsync(calendarEvent);
            }
            else
            {
                // The span is recomputed on the incoming object before the stored row is looked
                // up, so a bad RRULE throws before anything changes; the values then reach the row
                // through the copies below.
                if (!string.IsNullOrEmpty(calendarEvent.RRULE))
                {
                    calendarEvent.StartRecurrence = calendarEvent.StartTime;
                    calendarEvent.EndRecurrence = GetEndRecurrenceDate(calendarEvent);
                }
                // An Id that does not exist for this application is not found: null is returned.
                var updateEvent = await _dataContext.CalendarEvents.FirstOrDefaultAsync(x => x.ApplicationId == calendarEvent.ApplicationId && x.Id == calendarEvent.Id);
                if (updateEvent == null)
                {
                    return null;
                }
                // The stored row is overwritten field by field from the incoming object. Fields
                // not copied here, such as OwnerId, CreatedByUserId and DeletedReason, keep their
                // stored values.
                updateEvent.ObjectId = calendarEvent.ObjectId;
                updateEvent.ObjectName = calendarEvent.ObjectName;
                updateEvent.ObjectInfo = calendarEvent.ObjectInfo;
                updateEvent.Attendees = calendarEvent.Attendees;
                updateEvent.AttendeesList = calendarEvent.AttendeesList;
                updateEvent.AttendeesInfo = calendarEvent.AttendeesInfo;
                updateEvent.AttendeesInfoObj = calendarEvent.AttendeesInfoObj;
                updateEvent.Description = calendarEvent.Description;
                updateEvent.EndRecurrence = calendarEvent.EndRecurrence;
                updateEvent.EndTime = calendarEvent.EndTime;
                updateEvent.EventDetail = calendarEvent.EventDetail;
                updateEvent.EventDetailObject = calendarEvent.EventDetailObject;
                // The history is taken as sent; no entry is appended for an update.
                updateEvent.EventHistoriesObject = calendarEvent.EventHistoriesObject;
                updateEvent.ICalString = calendarEvent.ICalString;
                // IsDeleted comes from the caller, so an update can restore a soft-deleted event
                // or mark one deleted without a reason.
                updateEvent.IsDeleted = calendarEvent.IsDeleted;
                updateEvent.Language = calendarEvent.Language;
                updateEvent.Location = calendarEvent.Location;
                updateEvent.Guest = calendarEvent.Guest;
                updateEvent.LastModifiedOnDate = DateTime.Now;
                updateEvent.RRULE = calendarEvent.RRULE;
                updateEvent.StartRecurrence = calendarEvent.StartRecurrence;
                updateEvent.StartTime = calendarEvent.StartTime;
                updateEvent.Title = calendarEvent.Title;
                _dataContext.CalendarEvents.Update(updateEvent);
            }
            // One SaveChangesAsync covers both branches, and the cache is cleared only once it
            // succeeds. The object passed in is returned rather than the tracked row, so on update
            // it lacks the LastModifiedOnDate written to the row.
            await _dataContext.SaveChangesAsync();
            InvalidCache(calendarEvent.Id);
            return calendarEvent;
        }

        public async Task<Entities.CalendarEvent> Delete(Guid applicationId, Guid id, string deleteReason)
        {
            // A missing row is not found: null is returned. The row is kept and only marked as
            // deleted.
            var eventEntity = await _dataContext.CalendarEvents.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (eventEntity == null)
            {
                return null;
            }
            // IsDeleted is not checked first, so deleting an already deleted event succeeds again
            // and overwrites its reason.
            eventEntity.IsDeleted = true;
            eventEntity.DeletedReason = deleteReason;
            _dataContext.CalendarEvents.Update(eventEntity);
            await _dataContext.SaveChangesAsync();
            InvalidCache(id);
            return eventEntity;
        }

        public async Task<IList<Entities.CalendarEvent>> ListByListOfUser(Guid applicationId, List<Guid> listOfUser, DateTime start, DateTime end)
        {
            var listInRange = await ListByAppAndTime(applicationId, start, end);

            // The projection is deferred, so it runs again for each event it is intersected with;
            // the text form is needed because AttendeesList holds ids as strings.
            var listOfUserString = listOfUser.Select(x => { return x.ToString(); });

            // An event without an owner is matched by its attendees alone. AttendeesList must not
            // be null.
            var result = listInRange.Where(x => { return ((x.OwnerId != null && listOfUser.Contains(x.OwnerId.Value)) || x.AttendeesList.Intersect(listOfUserString).Any()); }).ToList();
            return result;
        }

        public async Task<IList<Guid>> ListBusyByListOfUser(Guid applicationId, Guid eventId, List<Guid> dataUsers, DateTime start, DateTime end)
        {
            var listInRange = await ListByAppAndTime(applicationId, start, end);

            List<Guid> result = new List<Guid>();
            foreach (var uid in dataUsers)
            {
                // A user counts as busy if any single event or occurrence in the window, other
                // than eventId, has them as owner or lists them in Attendees. Passing the id of an
                // event being edited keeps it from counting against its own attendees. The result
                // keeps the order of dataUsers and repeats duplicate ids.
                var isExist = listInRange.FirstOrDefault(x => { return (x.Id != eventId) && ((x.OwnerId == uid) || x.Attendees.Contains(uid.ToString())); });
                if (isExist != null)
                {
                    result.Add(uid);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the start times of the periods within start..end at which all the given users are
        /// free, in time order.
        /// </summary>
        public async Task<IList<DateTime>> SuggestionTimeByListOfUsers(Guid applicationId, List<Guid> dataUsers, DateTime start, DateTime end)
        {
            var listInRange = await ListByAppAndTime(applicationId, start, end);

            var listOfUserString = dataUsers.Select(x => { return x.ToString(); });

            // As in ListByListOfUser, an event without an owner is matched by its attendees alone.
            var listFilter = listInRange.Where(x => { return ((x.OwnerId != null && dataUsers.Contains(x.OwnerId.Value)) || x.AttendeesList.Intersect(listOfUserString).Any()); }).ToList();
            // Null means no user has been processed yet, so the first user's free list seeds the
            // intersection; with an empty dataUsers the loop never runs and an empty list is
            // returned.
            List<DateTime>? finalResult = null;

            foreach (var uid in dataUsers)
            {
                // Each user's free slots are worked out separately; only the slots that every user
                // has free are kept.
                var listEvent = listFilter.Where(x => { return ((x.OwnerId == uid) || x.Attendees.Contains(uid.ToString())); }).ToList();

                // The same start..end range is used for every user, so their free lists share
                // period boundaries and can be matched by exact start time.
                var listFreeTime = GetListOfFreeTime(listEvent, start, end);

                // Intersect keeps the starts found in both lists, in the order of finalResult and
                // without duplicates. For example, A free at 9:00 and 10:00 and B free at 10:00
                // and 11:00 leaves only 10:00.
                finalResult = finalResult == null ? listFreeTime : finalResult.Intersect(listFreeTime).ToList();
            }

            return finalResult ?? new List<DateTime>();
        }

        public async Task<IList<Entities.CalendarEvent>> ListByFilter(Guid applicationId, string title, string location, string attendees)
        {
            // Unlike the other queries, this one does not expand recurring events.
            var results = await _dataContext.CalendarEvents
                .Where(x => x.ApplicationId == applicationId && x.IsDeleted == false
                            && (string.IsNullOrEmpty(title) || x.Title.Contains(title))
                            && (string.IsNullOrEmpty(location) || x.Location.Contains(location))
                            && (string.IsNullOrEmpty(attendees) || x.Attendees.Contains(attendees))
                            )
                .ToListAsync();
            return results;
        }

        /// <summary>
        /// This is the shared source for every time-range query. It selects each event, or series,
        /// that overlaps the window, excludes soft-deleted rows and expands each recurring event into
        /// one copy per occurrence in the window.
        /// </summary>
        private async Task<IList<Entities.CalendarEvent>> ListByAppAndTime(Guid applicationId, DateTime start, DateTime end)
        {
            // Single events are matched on StartTime..EndTime and recurring ones on
            // StartRecurrence..EndRecurrence, both by strict overlap. For a 10:00 to 11:00 window,
            // an event from 9:30 to 10:15 is kept, but one from 9:00 to 10:00 is not.
            var result = await _dataContext.CalendarEvents
                .Where(x => (x.ApplicationId == applicationId &&
                            x.IsDeleted == false &&
                            ((string.IsNullOrEmpty(x.RRULE) && (x.StartTime < end && x.EndTime > start)) ||
                            (!string.IsNullOrEmpty(x.RRULE) && (x.StartRecurrence < end && x.EndRecurrence > start)))))
                            .OrderBy(x => x.StartTime).ToListAsync();

            var listNormal = result.Where(x => string.IsNullOrEmpty(x.RRULE)).ToList();

            var listRecurring = result.Where(x => !string.IsNullOrEmpty(x.RRULE));

            List<Entities.CalendarEvent> listOccurrence = new List<Entities.CalendarEvent>();

            foreach (var rec in listRecurring)
            {
                // Each occurrence gets its own copy from a JSON round trip, so setting its times
                // leaves the loaded entity and the other copies unchanged. Every copy keeps the
                // series Id, so one Id can appear several times in a result.
                var recString = System.Text.Json.JsonSerializer.Serialize(rec);
                foreach (var occ in GetOccurrenceCalender(rec, start, end))
                {
                    var newRec = JsonSerializer.Deserialize<Entities.CalendarEvent>(recString);
                    newRec.StartTime = occ.Period.StartTime.Value;
                    newRec.EndTime = occ.Period.EffectiveEndTime!.Value;
                    listOccurrence.Add(newRec);
                }
            }

            // Ordering by StartTime applies to the single events only; occurrences are appended
            // after them, so the combined list is not sorted by time.
            listNormal.AddRange(listOccurrence);
            return listNormal;
        }

        /// <summary>
        /// Runs after each successful save or delete, so the next Get reads the database again.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            // The master key "Calendar*" removes every key that starts with "Calendar".
            _cacheService.Remove(cacheMasterKey);
        }

        private string BuildCacheKey(Guid eventId)
        {
            // An event id gives "Calendar-" followed by the id in Guid.ToString's default form.
            return $"{CachePrefix}-{eventId.ToString()}";
        }

        private string BuildCacheMasterKey()
        {
            return $"{CachePrefix}*";
        }

        #region Recurring ical

        /// <summary>
        /// A time with no time zone, from the DateTime value whatever its kind.
        /// </summary>
        private static CalDateTime ToFloating(DateTime value)
        {
            return new CalDateTime(DateTime.SpecifyKind(value, DateTimeKind.Unspecified));
        }

        /// <summary>
        /// Builds a one-event Ical.Net calendar from the entity's StartTime, EndTime and RRULE as
        /// floating times, so the series is anchored at StartTime (equal to StartRecurrence after
        /// Save). It returns a lazy sequence of occurrences from searchStart, cut off by
        /// TakeWhileBefore at searchEnd so that an open-ended rule stays bounded while
        /// ListByAppAndTime enumerates it.
        /// </summary>
        private IEnumerable<Occurrence> GetOccurrenceCalender(Entities.CalendarEvent calEvent, DateTime searchStart, DateTime searchEnd)
        {
            var eventStart = calEvent.StartTime;
            var eventEnd = calEvent.EndTime;
            var recurrencePattern = new RecurrencePattern(calEvent.RRULE);
            var calEventIcal = new Ical.Net.CalendarComponents.CalendarEvent()
            {
                Start = ToFloating(eventStart),
                End = ToFloating(eventEnd),
                RecurrenceRules = new List<RecurrencePattern>()
                {
                    recurrencePattern
                }
            };
            var calendar = new Ical.Net.Calendar();
            calendar.Events.Add(calEventIcal);
            return calendar.GetOccurrences(ToFloating(searchStart)).TakeWhileBefore(ToFloating(searchEnd));
        }

        /// <summary>
        /// Works out how far a recurring series reaches, and Save stores the result as
        /// EndRecurrence for the window query.
        /// </summary>
        private DateTime GetEndRecurrenceDate(Entities.CalendarEvent calendarEvent)
        {
            DateTime end = DateTime.MinValue;
            var eventStart = calendarEvent.StartTime;
            var eventEnd = calendarEvent.EndTime;
            var recurrencePattern = new RecurrencePattern(calendarEvent.RRULE);
            var calEventIcal = new Ical.Net.CalendarComponents.CalendarEvent()
            {
                Start = ToFloating(eventStart),
                End = ToFloating(eventEnd),
                RecurrenceRules = new List<RecurrencePattern>()
                {
                    recurrencePattern
                }
            };

            // An RRULE that cannot be parsed throws where its pattern is built above, and one whose
            // frequency is None is rejected here, so a new or updated recurring event with such a
            // rule is never saved.
            if (calEventIcal.RecurrenceRules.FirstOrDefault().Frequency.ToString() == "None")
            {
                throw new ArgumentException("CustomRecurrenceIsIncorrect.");
            }

            // The list holds only the rule built above, so Max yields that rule.
            var recurrencePatternMax = calEventIcal.RecurrenceRules.Max();

            // UNTIL takes precedence over COUNT, which counts occurrences INTERVAL units apart. With
            // neither set, the series is treated as open-ended and runs to DateTime.MaxValue.
            if (recurrencePatternMax.Until != null)
            {
                end = recurrencePatternMax.Until.Value;
            }
            else
                if (recurrencePatternMax.Count > 0)
            {
                if (calendarEvent.StartRecurrence == null)
                {
                    calendarEvent.StartRecurrence = eventStart;
                }
                if (recurrencePatternMax.Frequency == FrequencyType.Minutely)
                {
                    end = calendarEvent.StartRecurrence.Value.AddMinutes(recurrencePatternMax.Count.Value * recurrencePatternMax.Interval);
                }
                else if (recurrencePatternMax.Frequency == FrequencyType.Hourly)
                {
                    end = calendarEvent.StartRecurrence.Value.AddHours(recurrencePatternMax.Count.Value * recurrencePatternMax.Interval);
                }
                else if (recurrencePatternMax.Frequency == FrequencyType.Daily)
                {
                    // Example: FREQ=DAILY;COUNT=5;INTERVAL=2 from a 09:00 start gives an end 10
                    // days later at 09:00. The last occurrence starts 8 days in, so the end lies
                    // one interval past it.
                    end = calendarEvent.StartRecurrence.Value.AddDays(recurrencePatternMax.Count.Value * recurrencePatternMax.Interval);
                }
                else if (recurrencePatternMax.Frequency == FrequencyType.Weekly)
                {
                    end = calendarEvent.StartRecurrence.Value.AddDays((recurrencePatternMax.Count.Value * recurrencePatternMax.Interval) * 7);
                }
                else if (recurrencePatternMax.Frequency == FrequencyType.Monthly)
                {
                    end = calendarEvent.StartRecurrence.Value.AddMonths(recurrencePatternMax.Count.Value * recurrencePatternMax.Interval);
                }
                else if (recurrencePatternMax.Frequency == FrequencyType.Yearly)
                {
                    end = calendarEvent.StartRecurrence.Value.AddYears(recurrencePatternMax.Count.Value * recurrencePatternMax.Interval);
                }
            }
            else
            {
                end = DateTime.MaxValue;
            }
            return end;
        }

        #endregion Recurring ical

        #region Free time 

        /// <summary>
        /// Collects periods within start..end over the full day (hours 0 to 24), with the span of
        /// each given event or occurrence added as an excluded period. It returns the start of each
        /// collected period in the order the forward search yields them.
        /// </summary>
        private List<DateTime> GetListOfFreeTime(List<Entities.CalendarEvent> listEvent, DateTime start, DateTime end)
        {
            var collectorFilter = new CalendarPeriodCollectorFilter();
            collectorFilter.CollectingHours.Add(new HourRange(0, 24));
            var searchRange = new CalendarTimeRange(start, end);

            List<DateTime> result = new List<DateTime>();

            foreach (var ev in listEvent)
            {
                collectorFilter.ExcludePeriods.Add(new TimeBlock(ev.StartTime, ev.EndTime));
            }

            var calendarExtractor = new CalendarPeriodCollector(collectorFilter, searchRange, SeekDirection.Forward);
            calendarExtractor.CollectHours(); // Executing the collection
            foreach (var res in calendarExtractor.Periods)
            {
                result.Add(res.Start);
            }

            return result;
        }

        #endregion Free time
    }
}
