/*
 * Exercises the organization service end to end against the test database. Each test saves a small
 * tree of organizations through SaveAsync, then checks reads, filtered and paged listings, moves,
 * deletes and isolation between applications. Every call goes through Call, which resolves the
 * service in a fresh scope, so each step sees only what earlier calls have stored. Rows are tagged
 * with this instance's random application id, so listings see only the rows the running test
 * created, even though the database is shared.
 */
using GALREVAN.BaseService.Business;
using GALREVAN.BaseService.Business.Organization;
using Xunit;

namespace GALREVAN.BaseService.Tests
{
    public class OrganizationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own provider and its
        /// own random application and user ids.
        /// </summary>
        private readonly IServiceProvider _provider = TestHost.Build(BaseServiceCollectionExtensions.RegisterBaseServiceComponents);
        private readonly Guid _app = Guid.NewGuid();
        private readonly Guid _user = Guid.NewGuid();

        private Task<T> Call<T>(Func<IOrganizationService, Task<T>> call) => _provider.Call(call);

        /// <summary>
        /// Name is derived from the code, so "HQ" is stored as "Unit hq". Passing user stores the
        /// row as created by someone other than _user.
        /// </summary>
        private Task<Entities.Organization> Save(string code, Guid? parentId = null, string? type = null, int? loai = null, Guid? user = null) =>
            Call(s => s.SaveAsync(user ?? _user, _app, new Entities.Organization { Code = code, Name = "Unit " + code.ToLowerInvariant(), ParentId = parentId, Type = type, Loai = loai }));

        private async Task<string[]> Codes(OrganizationQueryModel query) =>
            (await Call(s => s.GetAllAsync(_app, query))).Items.Select(x => x.Code).ToArray();

        [Fact]
        public async Task SavedOrganizationIsReadAndListed()
        {
            var saved = await Save("HQ");

            var byId = await Call(s => s.GetAsync(_app, saved.Id));
            var byCode = await Call(s => s.GetByCodeAsync(_app, "HQ"));
            var query = new OrganizationQueryModel();
            var page = await Call(s => s.GetAllAsync(_app, query));

            Assert.Equal("Unit hq", byId.Name);
            Assert.Equal(_user, byId.CreatedByUserId);
            Assert.Equal(saved.Id, byCode.Id);
            Assert.Equal(new[] { saved.Id }, page.Items.Select(x => x.Id));
            // After the listing, the query passed in reads PageSize 20 and CurrentPage 1, which is
            // the paging used when none is given.
            Assert.Equal(20, query.PageSize);
            Assert.Equal(1, query.CurrentPage);
        }

        [Fact]
        public async Task ListingsApplyEachFilter()
        {
            var root = await Save("ROOT", type: "company");
            var north = await Save("NORTH", root.Id, type: "branch", loai: 1);
            await Save("SOUTH", root.Id, type: "branch", loai: 2);
            await Save("SHOP", north.Id, user: Guid.NewGuid());

            // As every expected array shows, listings come back ordered by code, ascending.
            Assert.Equal(new[] { "NORTH", "SOUTH" }, await Codes(new OrganizationQueryModel { ParentId = root.Id }));
            Assert.Equal(new[] { "SHOP" }, await Codes(new OrganizationQueryModel { ParentCode = "NORTH" }));
            // Only ROOT and NORTH have children; SOUTH and SHOP are leaves.
            Assert.Equal(new[] { "NORTH", "ROOT" }, await Codes(new OrganizationQueryModel { HasChild = true }));
            Assert.Equal(new[] { "NORTH", "SOUTH" }, await Codes(new OrganizationQueryModel { Type = "branch" }));
            Assert.Equal(new[] { "SOUTH" }, await Codes(new OrganizationQueryModel { Loai = 2 }));
            Assert.Equal(new[] { "NORTH", "ROOT" }, await Codes(new OrganizationQueryModel { Ids = new List<Guid> { root.Id, north.Id } }));
            // Every name starts with "Unit", but only NORTH and SOUTH also contain "TH", so a row
            // must match each term to be listed.
            Assert.Equal(new[] { "NORTH", "SOUTH" }, await Codes(new OrganizationQueryModel { ListTextSearch = new() { "Unit", "TH" } }));
            // Sorted by code descending, the order is SOUTH, SHOP, ROOT, NORTH. With two rows per
            // page, page 2 holds ROOT then NORTH.
            Assert.Equal(new[] { "ROOT", "NORTH" }, await Codes(new OrganizationQueryModel { Sort = "-Code", PageSize = 2, CurrentPage = 2 }));
            // SHOP was saved by a different user, so only the three rows created by _user are
            // listed.
            var mine = await Call(s => s.GetAllByUserAsync(_app, _user, new OrganizationQueryModel()));
            Assert.Equal(new[] { "NORTH", "ROOT", "SOUTH" }, mine.Items.Select(x => x.Code));
        }
    
        [Fact]
        public async Task MovingAnOrganizationUpdatesBothParents()
        {
            var oldParent = await Save("OLD");
            var newParent = await Save("NEW");
            var child = await Save("CHILD", oldParent.Id);

            child.ParentId = newParent.Id;
            // The previous parent id is passed along with the moved child. OLD, which has no other
            // child, loses HasChild, while NEW gains it.
            await Call(s => s.SaveAsync(_user, _app, child, oldParent.Id));

            Assert.False((await Call(s => s.GetAsync(_app, oldParent.Id))).HasChild);
            Assert.True((await Call(s => s.GetAsync(_app, newParent.Id))).HasChild);
            Assert.Equal(new[] { "CHILD" }, await Codes(new OrganizationQueryModel { ParentCode = "NEW" }));
        }

        [Fact]
        public async Task DeleteRemovesDescendantsAndUpdatesTheParent()
        {
            var root = await Save("ROOT");
            var branch = await Save("BRANCH", root.Id);
            await Save("SHOP", branch.Id);

            // Deleting BRANCH also removes its child SHOP, and ROOT, left with no children, loses
            // HasChild.
            await Call(s => s.DeleteAsync(_app, branch.Id));

            Assert.Equal(new[] { "ROOT" }, await Codes(new OrganizationQueryModel()));
            Assert.False((await Call(s => s.GetAsync(_app, root.Id))).HasChild);
        }

        [Fact]
        public async Task UnknownIdIsNotFoundAndDeleteManyRollsBack()
        {
            var kept = await Save("KEPT");

            // An Id that is set but unknown makes SaveAsync fail with the not-found message
            // instead of inserting a new row.
            var update = await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.SaveAsync(_user, _app, new Entities.Organization { Id = Guid.NewGuid(), Code = "X", Name = "X" })));
            var delete = await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.DeleteAsync(_app, Guid.NewGuid())));
            // One unknown id fails the whole batch. KEPT still being listed afterwards shows that
            // none of the batch was deleted.
            await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.DeleteManyAsync(_app, new[] { kept.Id, Guid.NewGuid() })));

            Assert.Equal(IOrganizationService.Message_OrganizationNotFound, update.Message);
            Assert.Equal(IOrganizationService.Message_OrganizationNotFound, delete.Message);
            Assert.Equal(new[] { "KEPT" }, await Codes(new OrganizationQueryModel()));
            Assert.True(await Call(s => s.DeleteManyAsync(_app, new[] { kept.Id })));
            Assert.Empty(await Codes(new OrganizationQueryModel()));
        }

        [Fact]
        public async Task AnotherApplicationSeesNone()
        {
            var saved = await Save("HQ");
            var other = Guid.NewGuid();

            Assert.Null(await Call(s => s.GetAsync(other, saved.Id)));
            Assert.Null(await Call(s => s.GetByCodeAsync(other, "HQ")));
            Assert.Empty((await Call(s => s.GetAllAsync(other, new OrganizationQueryModel()))).Items);
            // Saving an existing organization under another application id is rejected, and the
            // original row stays readable under its own application.
            await Assert.ThrowsAsync<ArgumentException>(() => Call(s => s.SaveAsync(_user, other, saved)));
            Assert.NotNull(await Call(s => s.GetAsync(_app, saved.Id)));
        }
    }
}
