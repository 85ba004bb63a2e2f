/*
 * Keeps customer groups per application in an EF Core context, linked into a tree by ParentId,
 * with a cache in front of the reads. GetAllAsync and GetAsync go through GetOrCreate with keys
 * built from one shared prefix. Each successful save or delete then removes the item's key and a
 * wildcard master key. Deletes walk the subtree depth-first before removing a node.
 * DeleteManyAsync runs several such deletes inside one transaction and saves once.
 */
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.BaseService.Business.ViewModels;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
 
namespace GALREVAN.BaseService.Business
{
    public class ResCustomerGroupRepository : IResCustomerGroupRepository
    {
        /// <summary>
        /// Every cache key starts with this prefix, for example "rescustomergroup-" plus a group
        /// id, or plus application, page, size and sort for a list.
        /// </summary>
        const string CachePrefix = "rescustomergroup-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;
        public ResCustomerGroupRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        public virtual async Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20. The defaults are written back into
            // the caller's model, not into a copy.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            var query = _dataContext.ResCustomerGroup.Where(q => q.ApplicationId == applicationId);

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                // Each term adds another Where, so the terms are ANDed: with ["ab", "cd"], only
                // names containing both strings match.
                foreach (var textSearch in queryModel.ListTextSearch)
                {
                    query = query.Where(q => q.Name.Contains(textSearch));
                }
            }

            // Guid.Empty counts as no parent filter, the same as null.
            if (queryModel.ParentId != null && queryModel.ParentId != Guid.Empty)
            {
                query = query.Where(x => x.ParentId == queryModel.ParentId);
            }
            var fieldSort = string.Empty;
            // An empty sort or "-LastModifiedOnDate" falls back to ordering by Name and passes an
            // empty sort field. Any other string goes to GetPagedAsync unchanged.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                query = query.OrderBy(x => x.Name);
            }
            else
            {
                fieldSort = queryModel.Sort;
            }
            return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, fieldSort);
        }
        public virtual async Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            // The key covers application, page, size and sort. For application A, page 1, size 20
            // and no sort, it is "rescustomergroup-A-1-20-".
            var cacheKey = $"{CachePrefix}{applicationId}-{queryModel.CurrentPage}-{queryModel.PageSize}-{queryModel.Sort}";
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                var query = _dataContext.ResCustomerGroup.Where(x => x.ApplicationId == applicationId);
                var fieldSort = string.Empty;
                if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
                {
                    query = query.OrderBy(x => x.Name);
                }
                else
                {
                    fieldSort = queryModel.Sort;
                }
                return await query.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, fieldSort);
            });
        }
        public virtual async Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id)
        {
            // This key holds only the id, not the application. Because of that, the check in the
            // return statement compares the application id again before a cached entity is
            // returned.
            var cacheKey = BuildCacheKey(id);
            var customerGroup = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.ResCustomerGroup.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
            // A group cached under another application, or not found at all, comes back as null.
            return customerGroup?.ApplicationId == applicationId ? customerGroup : null;
        }
        public virtual async Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId)
        {
            // An empty Id marks a new group. It gets a fresh id, creation and modification times,
            // the actor and the application before it is added.
            if (customerGroup.Id == Guid.Empty)
            {
                customerGroup.Id = Guid.NewGuid();
                customerGroup.CreatedOnDate = DateTime.Now;
                customerGroup.ApplicationId = applicationId;
                customerGroup.CreatedByUserId = actorId;
                customerGroup.LastModifiedOnDate = DateTime.Now;
                await _dataContext.ResCustomerGroup.AddAsync(customerGroup);
                // When the parent exists, it is loaded with a synchronous query and marked
                // modified so it is saved along with the child. A parent id that matches nothing
                // is skipped without error.
                if (customerGroup.ParentId != null)
                {
                    var parent = _dataContext.ResCustomerGroup.FirstOrDefault(x => x.Id == customerGroup.ParentId);
                    if (parent != null)
                    {
                        _dataContext.ResCustomerGroup.Update(parent);
                    }
                }
            }
            else
            {
                // The existence check is scoped to the application, so updating an id owned by
                // another application throws the not-found message.
                var exists = await _dataContext.ResCustomerGroup.AnyAsync(x => x.ApplicationId == applicationId && x.Id == customerGroup.Id);
                if (!exists)
                {
                    throw new ArgumentException(IResCustomerGroupRepository.Message_ResCustomerGroupNotFound);
                }
                // The creation fields are copied from the stored entity, which may be the cached
                // one, so a caller cannot change them through an update.
                var item = await GetAsync(applicationId, customerGroup.Id);
                customerGroup.CreatedOnDate = item.CreatedOnDate;
                customerGroup.CreatedByUserId = item.CreatedByUserId;
                // The mapped result replaces customerGroup. The lines after it then reset the
                // application id, the modification time and the actor on that result.
                customerGroup = AutoMapperUtils.GetIgnoreNullMapper<ResPartnerEntity, ResPartnerEntity>().Map<Entities.ResCustomerGroup, Entities.ResCustomerGroup>(customerGroup, item);
                customerGroup.ApplicationId = applicationId;
                customerGroup.LastModifiedOnDate = DateTime.Now;
                customerGroup.LastModifiedByUserId = actorId;
                _dataContext.ResCustomerGroup.Update(customerGroup);
            }
            // The cache is cleared only after SaveChangesAsync returns, so a failed save leaves
            // the cached entries in place.
            await _dataContext.SaveChangesAsync();
            InvalidCache(customerGroup.Id);
            return customerGroup;
        }
        public virtual async Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id)
        {
            var customerGroup = await _dataContext.ResCustomerGroup.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (customerGroup == null)
            {
                throw new ArgumentException(IResCustomerGroupRepository.Message_ResCustomerGroupNotFound);
            }
            // RecursiveDelete only marks the whole subtree for removal. The single
            // SaveChangesAsync call below then removes every marked row together.
            RecursiveDelete(customerGroup, applicationId);
            await _dataContext.SaveChangesAsync();

            InvalidCache(customerGroup.Id);
            return customerGroup;
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // All ids are deleted or none. One id that is missing throws before SaveChangesAsync,
            // and disposing the uncommitted transaction rolls it back.
            using (var transaction = _dataContext.Database.BeginTransaction())
            {
                try
                {
                    foreach (var id in deleteIds)
                    {
                        var customerGroup = await _dataContext.ResCustomerGroup.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                        if (customerGroup == null)
                        {
                            throw new ArgumentException(IResCustomerGroupRepository.Message_ResCustomerGroupNotFound);
                        }
                        RecursiveDelete(customerGroup, applicationId);
                    }
                    await _dataContext.SaveChangesAsync();
                    transaction.Commit();
                    // Cache entries are removed only after the commit, one item key per requested
                    // id.
                    foreach (var id in deleteIds)
                    {
                        InvalidCache(id);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure, including the not-found case, is rethrown as an
                    // ArgumentException that carries only the original message.
                    throw new ArgumentException(ex.Message);
                }
            }
        }
        /// <summary>
        /// Removes both the single-item key and the master key built from the prefix and "*".
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }
        private string BuildCacheKey(Guid id)
        {
            return CachePrefix + id.ToString();
        }
        private string BuildCacheMasterKey()
        {
            return CachePrefix + "*";
        }
        /// <summary>
        /// Works depth-first: children are marked before their parent. For a chain A→B→C, C is
        /// removed first, then B, then A. Each level runs its own synchronous query for children in
        /// the same application.
        /// </summary>
        private void RecursiveDelete(Entities.ResCustomerGroup parent, Guid applicationId)
        {
            var children = _dataContext.ResCustomerGroup.Where(x => x.ApplicationId == applicationId && x.ParentId == parent.Id).ToList();

            if (children.Any())
            {
                foreach (var child in children)
                {
                    RecursiveDelete(child, applicationId);
                }
            }
            _dataContext.ResCustomerGroup.Remove(parent);
        }
    }
}
