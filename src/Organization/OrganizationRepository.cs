using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
namespace GALREVAN.BaseService.Business.Organization
{
    public class OrganizationRepository : IOrganizationRepository
    {
        private const string CachePrefix = "organization-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;
        public OrganizationRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        [Obsolete("Use GetAll instead.")]
        public virtual async Task<Pagination<Entities.Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel)
        {
            return await GetAllAsync(applicationId, queryModel);
        }
        public virtual async Task<Pagination<Entities.Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel)
        {
            return await GetPagedAsync(_dataContext.Organizations.Where(x => x.ApplicationId == applicationId), applicationId, queryModel);
        }
        public virtual async Task<Pagination<Entities.Organization>> GetAllByUserAsync(Guid applicationId, Guid userId, OrganizationQueryModel queryModel)
        {
            return await GetPagedAsync(_dataContext.Organizations.Where(x => x.ApplicationId == applicationId && x.CreatedByUserId == userId), applicationId, queryModel);
        }
        public virtual async Task<Entities.Organization> GetAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.Organizations.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
        }
        public virtual async Task<Entities.Organization> GetByCodeAsync(Guid applicationId, string code)
        {
            return await _dataContext.Organizations.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }
        /// <summary>
        /// An empty Id inserts; any other Id updates that organization of the application. The new
        /// parent gets HasChild, and a parent the organization left keeps it only while it has
        /// children.
        /// </summary>
        public virtual async Task<Entities.Organization> SaveAsync(Guid userId, Guid applicationId, Entities.Organization organization, Guid? oldParentId = null)
        {
            if (organization.Id == Guid.Empty)
            {
                organization.Id = Guid.NewGuid();
                organization.ApplicationId = applicationId;
                organization.CreatedByUserId = userId;
                organization.CreatedOnDate = DateTime.Now;
                organization.LastModifiedOnDate = DateTime.Now;
                await _dataContext.Organizations.AddAsync(organization);
            }
            else
            {
                var item = await _dataContext.Organizations.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == organization.Id);
                if (item == null)
                {
                    throw new ArgumentException(IOrganizationRepository.Message_OrganizationNotFound);
                }
                organization.ApplicationId = applicationId;
                organization.CreatedByUserId = item.CreatedByUserId;
                organization.CreatedOnDate = item.CreatedOnDate;
                organization.HasChild = item.HasChild;
                organization.LastModifiedByUserId = userId;
                organization.LastModifiedOnDate = DateTime.Now;
                _dataContext.Organizations.Update(organization);
            }
            var parent = await _dataContext.Organizations.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == organization.ParentId);
            if (parent != null)
            {
                parent.HasChild = true;
                InvalidCache(applicationId, parent.Id);
            }
            if (oldParentId.HasValue && oldParentId != organization.ParentId)
            {
                await UpdateHasChildAsync(applicationId, oldParentId.Value, organization.Id);
            }
            await _dataContext.SaveChangesAsync();
            InvalidCache(applicationId, organization.Id);
            return organization;
        }
        /// <summary>
        /// Removes the organization and its descendants.
        /// </summary>
        public virtual async Task<Entities.Organization> DeleteAsync(Guid applicationId, Guid id)
        {
            var organization = await _dataContext.Organizations.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (organization == null)
            {
                throw new ArgumentException(IOrganizationRepository.Message_OrganizationNotFound);
            }
            RecursiveDelete(organization, applicationId);
            if (organization.ParentId.HasValue)
            {
                await UpdateHasChildAsync(applicationId, organization.ParentId.Value, organization.Id);
            }
            await _dataContext.SaveChangesAsync();
            return organization;
        }
        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            using var transaction = _dataContext.Database.BeginTransaction();
            try
            {
                foreach (var id in deleteIds)
                {
                    await DeleteAsync(applicationId, id);
                }
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
        private async Task<Pagination<Entities.Organization>> GetPagedAsync(IQueryable<Entities.Organization> items, Guid applicationId, OrganizationQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            if (queryModel.ListTextSearch != null)
            {
                foreach (var ts in queryModel.ListTextSearch)
                {
                    items = items.Where(x => x.Name.Contains(ts) || x.Code.Contains(ts));
                }
            }
            if (queryModel.Ids != null && queryModel.Ids.Any())
            {
                items = items.Where(x => queryModel.Ids.Contains(x.Id));
            }
            if (queryModel.ParentId != null && queryModel.ParentId != Guid.Empty)
            {
                items = items.Where(x => x.ParentId == queryModel.ParentId);
            }
            if (!string.IsNullOrEmpty(queryModel.ParentCode))
            {
                items = items.Where(x => _dataContext.Organizations.Any(p => p.ApplicationId == applicationId && p.Id == x.ParentId && p.Code == queryModel.ParentCode));
            }
            if (queryModel.HasChild != null)
            {
                items = items.Where(x => x.HasChild == queryModel.HasChild);
            }
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                items = items.Where(x => x.Type == queryModel.Type);
            }
            if (queryModel.Loai != null)
            {
                items = items.Where(x => x.Loai == queryModel.Loai);
            }
            if (string.IsNullOrWhiteSpace(queryModel.Sort))
            {
                items = items.OrderBy(x => x.Name);
            }
            return await items.AsNoTracking().GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, queryModel.Sort);
        }
        /// <summary>
        /// The parent keeps HasChild only while a child other than leavingId is left.
        /// </summary>
        private async Task UpdateHasChildAsync(Guid applicationId, Guid parentId, Guid leavingId)
        {
            var parent = await _dataContext.Organizations.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == parentId);
            if (parent != null)
            {
                parent.HasChild = await _dataContext.Organizations.AnyAsync(x => x.ParentId == parentId && x.Id != leavingId);
                InvalidCache(applicationId, parentId);
            }
        }
        private void InvalidCache(Guid applicationId, Guid id)
        {
            _cacheService.Remove(BuildCacheKey(applicationId, id));
        }
        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            return CachePrefix + applicationId.ToString() + "-" + id.ToString();
        }
        private void RecursiveDelete(Entities.Organization parent, Guid applicationId)
        {
            var entities = _dataContext.Organizations.Where(x => x.ApplicationId == applicationId && x.ParentId == parent.Id).ToList();
            foreach (var entity in entities)
            {
                RecursiveDelete(entity, applicationId);
            }
            _dataContext.Organizations.Remove(parent);
            InvalidCache(applicationId, parent.Id);
        }
    }
}
