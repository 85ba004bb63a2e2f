/*
 * Tests the sequence service, which issues formatted numbers from a stored counter: the prefix,
 * then NumberNext left-padded with zeros to Padding digits, then the suffix. With the fixture
 * values, 42 and padding 5 give "INV00042/A". Issuing a number stores NumberNext plus
 * NumberIncrement, so 42 becomes 44. Other tests cover previews that leave the counter unchanged,
 * formatting of an arbitrary number, full updates, partial patches, and two requests that both
 * wait on one row held in an open transaction.
 */
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.BaseService.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.BaseService.Tests
{
    public class SequenceTests
    {
        private readonly IServiceProvider _provider = TestHost.Build(Business.BaseServiceCollectionExtensions.RegisterSequenceServiceComponents);
        private readonly Guid _app = Guid.NewGuid();

        private Task<T> Call<T>(Func<ISequenceService, Task<T>> call) => _provider.Call(call);

        /// <summary>
        /// The fixture starts the counter at 42 with step 2 and padding 5; with isGetNextSequence
        /// set, the save also issues the first number.
        /// </summary>
        private Task<SequenceCreatedResponseModel?> Save(string code, bool isGetNextSequence = false) =>
            Call(s => s.SaveAsync(_app, new Entities.Sequence { Code = code, Name = "Invoices", Prefix = "INV", Suffix = "/A", NumberNext = 42, NumberIncrement = 2, Padding = 5 }, isGetNextSequence));

        /// <summary>
        /// Reads the stored counter by code; the null-forgiving operator assumes the sequence was
        /// saved first.
        /// </summary>
        private async Task<int> StoredNumberNext(string code) => (await Call(s => s.FindAsync(_app, code)))!.NumberNext;

        [Fact]
        public async Task SavedSequenceIsFoundByIdAndCode()
        {
            var saved = await Save("INV");

            var byId = await Call(s => s.FindAsync(_app, saved!.Id));
            var byCode = await Call(s => s.FindAsync(_app, "INV"));

            Assert.Equal("Invoices", byId!.Name);
            Assert.Equal(_app, byId.ApplicationId);
            Assert.Equal(saved!.Id, byCode!.Id);
            Assert.Null(await Call(s => s.FindAsync(Guid.NewGuid(), saved.Id)));
            Assert.Null(await Call(s => s.FindAsync(Guid.NewGuid(), "INV")));
        }

        [Fact]
        public async Task SaveWithNextSequenceGivesTheFirstNumberAndMovesOnOnce()
        {
            var saved = await Save("INV", isGetNextSequence: true);

            // 42 padded to five digits gives "00042"; the counter advances once, by 2, to 44.
            Assert.Equal("INV00042/A", saved!.Value);
            Assert.Equal(44, await StoredNumberNext("INV"));
        }

        [Fact]
        public async Task SaveUpdatesAnExistingSequence()
        {
            var saved = await Save("INV");

            // A save with an existing Id replaces every field, Code included, so the sequence is
            // later found as BILL.
            await Call(s => s.SaveAsync(_app, new Entities.Sequence { Id = saved!.Id, Code = "BILL", Name = "Bills", Prefix = "B", Suffix = "/C", NumberNext = 7, NumberIncrement = 3, Padding = 2, IsActive = true, Implementation = "Yearly" }));

            var read = await Call(s => s.FindAsync(_app, saved!.Id));
            Assert.Equal(("BILL", "Bills", "B", 7, 2), (read!.Code, read.Name, read.Prefix, read.NumberNext, read.Padding));
            Assert.Equal(("/C", 3, true, "Yearly"), (read.Suffix, read.NumberIncrement, read.IsActive, read.Implementation));
        }

        [Fact]
        public async Task NextSequenceIsFormattedAndStored()
        {
            var saved = await Save("INV");
            // A plain save issues no number, so the counter stays at 42.
            Assert.Equal(42, await StoredNumberNext("INV"));

            // Issuing by id returns the current 42 and stores 44; issuing by code then returns 44
            // and stores 46.
            var byId = await Call(s => s.GetNextSequenceById(_app, saved!.Id));
            Assert.Equal(44, await StoredNumberNext("INV"));
            var byCode = await Call(s => s.GetNextSequenceByCode(_app, "INV"));

            Assert.Equal(("INV", "INV00042/A"), (byId!.Code, byId.Value));
            Assert.Equal("INV00044/A", byCode!.Value);
            Assert.Equal(46, await StoredNumberNext("INV"));
            Assert.Null(await Call(s => s.GetNextSequenceById(_app, Guid.NewGuid())));
            Assert.Null(await Call(s => s.GetNextSequenceByCode(_app, "NONE")));
        }

        [Fact]
        public async Task ConcurrentRequestsGetDistinctNumbers()
        {
            var saved = await Save("INV");
            using var scope = _provider.CreateScope();
            var otherRequest = scope.ServiceProvider.GetRequiredService<BaseServiceDbContext>();
            // The update runs inside a transaction in a separate scope and stays uncommitted until
            // the commit below, so the two requests started next run while it is open.
            var transaction = await otherRequest.Database.BeginTransactionAsync();
            await otherRequest.Sequences.Where(x => x.Id == saved!.Id).ExecuteUpdateAsync(s => s.SetProperty(x => x.Name, "Busy"));

            var requests = new[] { Call(s => s.GetNextSequenceById(_app, saved!.Id)), Call(s => s.GetNextSequenceByCode(_app, "INV")) };
            // The delay lets both requests reach the held row before the other transaction
            // commits.
            await Task.Delay(500);
            await transaction.CommitAsync();

            // Completion order is not fixed, so values are sorted; distinct 42 and 44 and a final
            // 46 show that neither request reused the other's number.
            Assert.Equal(new[] { "INV00042/A", "INV00044/A" }, (await Task.WhenAll(requests)).Select(x => x!.Value).OrderBy(x => x));
            Assert.Equal(46, await StoredNumberNext("INV"));
        }

        [Fact]
        public async Task NumbersWithoutStoringLeaveTheCounter()
        {
            await Save("INV");

            // Passing false previews the next number without storing it.
            var preview = await Call(s => s.GetNextSequenceByCode(_app, "INV", false));
            // GetSequenceByNumber is synchronous, so Task.FromResult adapts it to Call; 1234567 is
            // wider than the padding and is expected whole.
            var byNumber = _provider.Call<ISequenceService, Business.NextSequenceModel>(s => Task.FromResult(s.GetSequenceByNumber(_app, "INV", 1234567)));

            Assert.Equal("INV00042/A", preview!.Value);
            Assert.Equal("INV1234567/A", (await byNumber).Value);
            Assert.Equal(42, await StoredNumberNext("INV"));

            // Inside one Call, a preview followed by a storing request returns 42 both times, and
            // only the second call moves the counter to 44.
            var sameRequest = await Call(async s => new[] { await s.GetNextSequenceByCode(_app, "INV", false), await s.GetNextSequenceByCode(_app, "INV") });
            Assert.Equal(new[] { "INV00042/A", "INV00042/A" }, sameRequest.Select(x => x!.Value));
            Assert.Equal(44, await StoredNumberNext("INV"));
        }

        [Fact]
        public async Task PatchChangesOnlyTheGivenFields()
        {
            var saved = await Save("INV");
            var other = await Save("OTHER");

            // A whitespace-only Name is expected to leave "Invoices" unchanged, and unsent fields
            // keep their values; Suffix and Padding change.
            var one = await Call(s => s.PatchUpdateAsync(_app, new SequenceUpdateRequestModel { Id = saved!.Id, Name = " ", Suffix = "/B", Padding = 7 }, Guid.NewGuid()));
            // The unknown Id in this batch is skipped without an error, and only the known
            // sequence is returned.
            var many = await Call(s => s.PatchUpdateAsync(_app, new[]
            {
                new SequenceUpdateRequestModel { Id = other!.Id, NumberNext = 1, IsActive = true },
                new SequenceUpdateRequestModel { Id = Guid.NewGuid(), Name = "Unknown" },
            }, Guid.NewGuid()));

            Assert.Equal(saved!.Id, one!.Id);
            Assert.Equal(new[] { other!.Id }, many.Select(x => x.Id));
            var patched = await Call(s => s.FindAsync(_app, saved.Id));
            Assert.Equal(("Invoices", "INV", "/B", 42), (patched!.Name, patched.Prefix, patched.Suffix, patched.NumberNext));
            // Padding 7 turns 42 into "0000042" with the patched suffix.
            Assert.Equal("INV0000042/B", (await Call(s => s.GetNextSequenceById(_app, saved.Id)))!.Value);
            var otherPatched = await Call(s => s.FindAsync(_app, other.Id));
            Assert.Equal((1, true, "/A"), (otherPatched!.NumberNext, otherPatched.IsActive, otherPatched.Suffix));
        }
    }
}
