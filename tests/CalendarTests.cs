using GALREVAN.BaseService.Business.CalendarEvent;
using Xunit;

namespace GALREVAN.BaseService.Tests
{
    public class CalendarTests
    {
        private static readonly DateTime Day = new DateTime(2027, 3, 10, 0, 0, 0, DateTimeKind.Local);
        private readonly IServiceProvider _provider = TestHost.Build(Business.BaseServiceCollectionExtensions.RegisterCalendarServiceComponents);
        private readonly Guid _app = Guid.NewGuid();
        private readonly Guid _owner = Guid.NewGuid();
        private readonly Guid _attendee = Guid.NewGuid();

        private Task<T> Call<T>(Func<ICalendarService, Task<T>> call) => _provider.Call(call);

        private Task<Entities.CalendarEvent> Save(string title, DateTime start, int hours = 1, string? rrule = null, Guid? owner = null, params Guid[] attendees) =>
            Call(s => s.Save(new Entities.CalendarEvent
            {
                ApplicationId = _app, OwnerId = owner ?? _owner, CreatedByUserId = _owner, Title = title, Location = "Room " + title,
                StartTime = start, EndTime = start.AddHours(hours), RRULE = rrule, AttendeesList = attendees.Select(x => x.ToString()).ToList(),
            }));

        private static string[] Titles(IEnumerable<Entities.CalendarEvent> events) =>
            events.Select(x => $"{x.Title} {x.StartTime:dd HH}").OrderBy(x => x).ToArray();

        [Fact]
        public async Task SavedEventIsReadWithItsHistoryAndUpdated()
        {
            var saved = await Save("Review", Day.AddHours(9));

            var read = await Call(s => s.Get(_app, saved.Id));
            Assert.Equal("Review", read.Title);
            Assert.Contains("was created", Assert.Single(read.EventHistoriesObject).Actions);
            Assert.Null(await Call(s => s.Get(Guid.NewGuid(), saved.Id)));

            read.Title = "Design review";
            await Call(s => s.Save(read));
            Assert.Equal("Design review", (await Call(s => s.Get(_app, saved.Id))).Title);
        }

        [Fact]
        public async Task RecurrenceEndComesFromUntilElseCountElseOpen()
        {
            var until = await Save("Until", Day.AddHours(9), rrule: "FREQ=WEEKLY;UNTIL=20270401T000000");
            var count = await Save("Count", Day.AddHours(9), rrule: "FREQ=DAILY;COUNT=5");
            var open = await Save("Open", Day.AddHours(9), rrule: "FREQ=MONTHLY");
            var everyOther = await Save("Every other", Day.AddHours(9), rrule: "FREQ=DAILY;COUNT=3;INTERVAL=2");

            Assert.Equal(Day.AddHours(9), (await Call(s => s.Get(_app, count.Id))).StartRecurrence);
            Assert.Equal(new DateTime(2027, 4, 1), (await Call(s => s.Get(_app, until.Id))).EndRecurrence);
            Assert.Equal(Day.AddDays(5).AddHours(9), (await Call(s => s.Get(_app, count.Id))).EndRecurrence);
            Assert.Equal(DateTime.MaxValue, (await Call(s => s.Get(_app, open.Id))).EndRecurrence);
            Assert.Equal(new[] { "Every other 14 09" }, Titles(await Call(s => s.ListByOwnerDays(_app, _owner, Day.AddDays(4), Day.AddDays(5)))).Where(x => x.StartsWith("Every")));
        }

        [Fact]
        public async Task UnparsableRecurrenceIsRefused()
        {
            await Assert.ThrowsAnyAsync<ArgumentException>(() => Save("Broken", Day, rrule: "FREQ=SOMETIMES"));

            Assert.Empty(await Call(s => s.ListByFilter(_app, "Broken", "", "")));
        }

        [Fact]
        public async Task DeletedEventIsKeptButLeftOut()
        {
            var saved = await Save("Cancelled", Day.AddHours(9));

            Assert.Equal("No room", (await Call(s => s.Delete(_app, saved.Id, "No room"))).DeletedReason);

            Assert.Null(await Call(s => s.Get(_app, saved.Id)));
            Assert.Empty(await Call(s => s.ListByOwnerDays(_app, _owner, Day, Day.AddDays(1))));
            Assert.Empty(await Call(s => s.ListByFilter(_app, "Cancelled", "", "")));
        }

        [Fact]
        public async Task OwnerListingsHoldEveryOverlapAndEachOccurrence()
        {
            await Save("Daily", Day.AddDays(-3).AddHours(9), rrule: "FREQ=DAILY;COUNT=10");
            await Save("Trip", Day.AddDays(-1), hours: 72);
            await Save("Later", Day.AddDays(5));
            await Save("Theirs", Day.AddHours(14), owner: Guid.NewGuid());

            var mine = await Call(s => s.ListByOwnerDays(_app, _owner, Day, Day.AddDays(2)));
            var everyone = await Call(s => s.ListByOwnerDays(_app, null, Day, Day.AddDays(2)));
            var month = await Call(s => s.ListByOwnerMonth(_app, _owner, 2027, 3));

            Assert.Equal(new[] { "Daily 10 09", "Daily 11 09", "Trip 09 00" }, Titles(mine));
            Assert.Contains("Theirs 10 14", Titles(everyone));
            Assert.Equal(12, month.Count);
        }

        [Fact]
        public async Task AttendeeListingsHoldOwnedAndAttendedEvents()
        {
            var other = Guid.NewGuid();
            await Save("Owned", Day.AddHours(9), owner: _attendee);
            await Save("Invited", Day.AddHours(11), owner: other, attendees: _attendee);
            await Save("Unrelated", Day.AddHours(13), owner: other);
            await Save("April", new DateTime(2027, 4, 2), owner: other, attendees: new[] { Guid.NewGuid(), _attendee });

            Assert.Equal(new[] { "Invited 10 11", "Owned 10 09" }, Titles(await Call(s => s.ListByAttendee(_app, _attendee, Day, Day.AddDays(1)))));
            Assert.Equal(new[] { "April 02 00" }, Titles(await Call(s => s.ListByAttendeeMonth(_app, _attendee, 2027, 4))));
            Assert.Equal(new[] { "Invited 10 11", "Owned 10 09" }, Titles(await Call(s => s.ListByListOfUser(_app, new List<Guid> { _attendee }, Day, Day.AddDays(1)))));
        }

        [Fact]
        public async Task AnEventWithoutAnOwnerIsMatchedByItsAttendees()
        {
            await Call(s => s.Save(new Entities.CalendarEvent
            {
                ApplicationId = _app, CreatedByUserId = _owner, Title = "Room", Location = "Room A",
                StartTime = Day.AddHours(9), EndTime = Day.AddHours(10), AttendeesList = new List<string> { _attendee.ToString() },
            }));

            Assert.Equal(new[] { "Room 10 09" }, Titles(await Call(s => s.ListByListOfUser(_app, new List<Guid> { _attendee }, Day, Day.AddDays(1)))));
            var free = await Call(s => s.SuggestionTimeByListOfUsers(_app, new List<Guid> { _attendee }, Day.AddHours(8), Day.AddHours(11)));
            Assert.Equal(new[] { 8, 10 }, free.Select(x => x.Hour));
        }

        [Fact]
        public async Task BusyUsersLeaveOutTheGivenEvent()
        {
            var busy = Guid.NewGuid();
            var editing = Guid.NewGuid();
            await Save("Busy", Day.AddHours(9), owner: busy);
            var edited = await Save("Edited", Day.AddHours(9), owner: editing);

            var result = await Call(s => s.ListBusyByListOfUser(_app, edited.Id, new List<Guid> { busy, editing, Guid.NewGuid() }, Day, Day.AddDays(1)));

            Assert.Equal(new[] { busy }, result);
        }

        [Fact]
        public async Task SuggestionsAreTheWholeHoursThatEveryUserHasFree()
        {
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            await Save("First", Day.AddHours(9), owner: first);
            await Save("Second", Day.AddHours(10), owner: Guid.NewGuid(), attendees: second);

            var result = await Call(s => s.SuggestionTimeByListOfUsers(_app, new List<Guid> { first, second }, Day.AddHours(7.5), Day.AddHours(12)));

            Assert.Equal(new[] { 8, 11 }, result.Select(x => x.Hour));
        }

        [Fact]
        public async Task FilterMatchesTitleLocationAndAttendees()
        {
            await Save("Standup", Day.AddHours(9), attendees: _attendee);
            await Save("Standup", Day.AddHours(10));
            await Save("Retro", Day.AddHours(11), attendees: _attendee);

            Assert.Equal(2, (await Call(s => s.ListByFilter(_app, "Stand", "", ""))).Count);
            Assert.Equal(new[] { "Retro 10 11" }, Titles(await Call(s => s.ListByFilter(_app, "", "Room Retro", ""))));
            Assert.Equal(new[] { "Standup 10 09" }, Titles(await Call(s => s.ListByFilter(_app, "Standup", "", _attendee.ToString()))));
        }
    }
}
