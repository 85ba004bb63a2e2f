/*
 * Tests the customer group service through a test host built with the base service components,
 * covering saves, updates, filtered and paged queries, listing by application, cascading and batch
 * deletes, and not-found errors. Every call is scoped to an application id, and each test gets a
 * fresh one, so queries see only the groups that test saved. The helpers wrap creating a group and
 * reading group names so each test can assert on plain name arrays.
 */
using GALREVAN.BaseService.Business;
using GALREVAN.BaseService.Business.ResCustomerGroup;
using Xunit;

namespace GALREVAN.BaseService.Tests
{
    public class ResCustomerGroupTests
    {
        /// <summary>
        /// xUnit constructs the class once per test, so each test gets new values for these fields,
        /// including its own application id.
        /// </summary>
        private readonly IServiceProvider _provider = TestHost.Build(BaseServiceCollectionExtensions.RegisterBaseServiceComponents);
        private readonly Guid _app = Guid.NewGuid();
        private readonly Guid _actor = Guid.NewGuid();

        private Task<T> Call<T>(Func<IResCustomerGroupService, Task<T>> call) => _provider.Call(call);

        /// <summary>
        /// The entity carries no Id, so every call creates a new group; tests take the returned Id
        /// to use as a parent or as a lookup key.
        /// </summary>
        private Task<Entities.ResCustomerGroup> Save(string name, Guid? parentId = null) =>
            Call(s => s.SaveAsync(_app, new Entities.ResCustomerGroup { Name = name, ParentId = parentId }, _actor));

        /// <summary>
        /// Only names from the returned page are kept; the default page size of 20 covers the few
        /// rows these tests save.
        /// </summary>
        private async Task<string[]> Names(ResCustomerGroupQueryModel query) =>
            (await Call(s => s.GetFilterAsync(_app, query))).Items.Select(x => x.Name).ToArray();

        [Fact]
        public async Task SavedGroupIsReadBack()
        {
            var saved = await Save("Retail");

            var read = await Call(s => s.GetAsync(_app, saved.Id));

            Assert.Equal("Retail", read.Name);
            // The creator is taken from the actor argument, not from the entity.
            Assert.Equal(_actor, read.CreatedByUserId);
            // A valid id under another application id reads back as null.
            Assert.Null(await Call(s => s.GetAsync(Guid.NewGuid(), saved.Id)));
        }

        [Fact]
        public async Task UpdateAsAnApiCallerSendsIt()
        {
            var parent = await Save("Parent");
            var saved = await Save("Retail", parent.Id);

            // The update sends only Id and Name, so ParentId is null in the payload; the asserts
            // below expect the stored parent and creator to be kept.
            await Call(s => s.SaveAsync(_app, new Entities.ResCustomerGroup { Id = saved.Id, Name = "Wholesale" }, _actor));

            var read = await Call(s => s.GetAsync(_app, saved.Id));
            Assert.Equal("Wholesale", read.Name);
            Assert.Equal(_actor, read.LastModifiedByUserId);
            Assert.Equal((parent.Id, _actor), (read.ParentId, read.CreatedByUserId));
        }

        [Fact]
        public async Task GetFilterSearchesEveryTermUnderTheParentWithPagingDefaults()
        {
            var parent = await Save("Parent");
            await Save("North shop", parent.Id);
            await Save("South shop", parent.Id);
            await Save("North shop elsewhere");
            // Every term must match: "South shop" lacks "North", and "North shop elsewhere"
            // matches both terms but has no parent, so only "North shop" is expected.
            var query = new ResCustomerGroupQueryModel { ParentId = parent.Id, ListTextSearch = new() { "North", "shop" } };

            Assert.Equal(new[] { "North shop" }, await Names(query));
            // These defaults are read from the same query object after the call.
            Assert.Equal(20, query.PageSize);
            Assert.Equal(1, query.CurrentPage);
        }

        [Fact]
        public async Task GetFilterSortsAndPages()
        {
            await Save("B");
            await Save("C");
            await Save("A");

            // Saved as B, C, A; with no Sort given, results come back ordered by name ascending.
            Assert.Equal(new[] { "A", "B", "C" }, await Names(new ResCustomerGroupQueryModel()));
            // A leading "-" sorts descending, and CurrentPage counts from 1, so page 1 of size 2
            // holds C and B.
            var page = await Call(s => s.GetFilterAsync(_app, new ResCustomerGroupQueryModel { Sort = "-Name", PageSize = 2, CurrentPage = 1 }));
            Assert.Equal(new[] { "C", "B" }, page.Items.Select(x => x.Name));
            // TotalCount counts all matches, not only the rows on the page.
            Assert.Equal(3, page.TotalCount);
        }

        [Fact]
        public async Task GetAllListsTheApplicationsGroups()
        {
            await Save("B");
            await Save("A");
            var otherApp = Guid.NewGuid();
            await _provider.Call<IResCustomerGroupService, Entities.ResCustomerGroup>(s => s.SaveAsync(otherApp, new Entities.ResCustomerGroup { Name = "Other" }, _actor));

            var page = await Call(s => s.GetAllAsync(_app, new ResCustomerGroupQueryModel()));
            // A page size of 1 on page 2 yields the second name in sorted order, B.
            var secondPage = await Call(s => s.GetAllAsync(_app, new ResCustomerGroupQueryModel { PageSize = 1, CurrentPage = 2 }));
            var other = await Call(s => s.GetAllAsync(otherApp, new ResCustomerGroupQueryModel()));

            Assert.Equal(new[] { "A", "B" }, page.Items.Select(x => x.Name));
            Assert.Equal(new[] { "B" }, secondPage.Items.Select(x => x.Name));
            Assert.Equal(new[] { "Other" }, other.Items.Select(x => x.Name));
        }

        [Fact]
        public async Task DeleteRemovesTheGroupAndItsDescendants()
        {
            var parent = await Save("Parent");
            var child = await Save("Child", parent.Id);
            await Save("Grandchild", child.Id);
            await Save("Kept");

            // Deleting the parent is expected to remove both descendant levels but leave the
            // unrelated group.
            await Call(s => s.DeleteAsync(_app, parent.Id));

            Assert.Equal(new[] { "Kept" }, await Names(new ResCustomerGroupQueryModel()));
        }

        [Fact]
        public async Task DeleteManyDeletesAllOrNothing()
        {
            var first = await Save("First");
            var second = await Save("Second");
            await Save("Kept");

            // One unknown id makes the whole batch throw, and the asserts below expect First to
            // still exist.
            await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.DeleteManyAsync(_app, new[] { first.Id, Guid.NewGuid() })));
            Assert.Equal(new[] { "First", "Kept", "Second" }, await Names(new ResCustomerGroupQueryModel()));
            Assert.NotNull(await Call(s => s.GetAsync(_app, second.Id)));

            Assert.True(await Call(s => s.DeleteManyAsync(_app, new[] { first.Id, second.Id })));
            Assert.Equal(new[] { "Kept" }, await Names(new ResCustomerGroupQueryModel()));
            Assert.Null(await Call(s => s.GetAsync(_app, second.Id)));
        }

        [Fact]
        public async Task UnknownIdIsNotFound()
        {
            // An update with an unknown Id throws instead of creating a new group.
            var update = await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.SaveAsync(_app, new Entities.ResCustomerGroup { Id = Guid.NewGuid(), Name = "X" }, _actor)));
            var delete = await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.DeleteAsync(_app, Guid.NewGuid())));

            Assert.Equal(IResCustomerGroupService.Message_ResCustomerGroupNotFound, update.Message);
            Assert.Equal(IResCustomerGroupService.Message_ResCustomerGroupNotFound, delete.Message);
        }
    }
}
