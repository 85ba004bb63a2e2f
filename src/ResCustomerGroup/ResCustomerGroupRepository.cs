/*
 * Reads, saves and deletes customer groups, always scoped by an application id, using the EF Core
 * context and a cache service. Single-record reads and unfiltered pages go through the cache's
 * GetOrCreate, while filtered searches always query the database. Every save or delete writes
 * first with SaveChangesAsync and only then calls InvalidCache, which evicts the record's key and
 * the master key. Deletes cascade down the ParentId tree through RecursiveDelete before anything
 * is saved.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace GALREVAN.BaseService.Business.ResCustomerGroup
{
    public class ResCustomerGroupRepository : IResCustomerGroupRepository
    {
        /// <summary>
        /// Shared by every key: a record's key is this prefix plus its id, and the master key is
        /// this prefix plus "*".
        /// </summary>
        private const string CachePrefix = "rescustomergroup-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;
        public ResCustomerGroupRepository(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }
        public virtual async Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            // The defaults are written back into the caller's query model, so the caller sees page
            // 1 of size 20 after the call.
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            var items = _dataContext.ResCustomerGroup.Where(q => q.ApplicationId == applicationId);
            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                foreach (var ts in queryModel.ListTextSearch)
                {
                    // Each term adds its own Where, so the terms combine with AND: with ["ab",
                    // "cd"] only names containing both "ab" and "cd" are kept.
                    items = items.Where(q => q.Name.Contains(ts));
                }
            }
            // A ParentId of Guid.Empty counts as no parent filter.
            if (queryModel.ParentId != null && (queryModel.ParentId != Guid.Empty))
            {
                items = items.Where(x => x.ParentId == queryModel.ParentId);
            }
            var orderField = string.Empty;
            // An empty sort or "-LastModifiedOnDate" becomes name-ascending ordering with an empty
            // order field; any other Sort string is passed as the order field to GetPagedAsync.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
            {
                items = items.OrderBy(x => x.Name);
            }
            else
            {
                orderField = queryModel.Sort;
            }
            return await items.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderField);
        }
        public virtual async Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            // The key holds only application, page, size and sort, because this method ignores the
            // text and parent filters. With Sort null it ends in "-1-20-".
            var cacheKey = $"{CachePrefix}{applicationId}-{queryModel.CurrentPage}-{queryModel.PageSize}-{queryModel.Sort}";
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {

                var items = _dataContext.ResCustomerGroup.Where(x => x.ApplicationId == applicationId);
                var orderField = string.Empty;
                if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
                {
                    items = items.OrderBy(x => x.Name);
                }
                else
                {
                    orderField = queryModel.Sort;
                }
                return await items.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderField);
            });
        }
        /// <summary>
        /// Lấy thông tin bản ghi theo id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id)
        {
            // The key is built from the id alone, so the cached entry may have come from another
            // application's request; the check on the return line gives null on such a mismatch.
            var cacheKey = BuildCacheKey(id);
            var customerGroup = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.ResCustomerGroup.AsNoTracking().FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
            return customerGroup?.ApplicationId == applicationId ? customerGroup : null;
        }
        /// <summary>
        /// Thực hiện thêm hoặc sửa bản ghi
        /// </summary>
        /// <param name="customerGroup"></param>
        /// <returns></returns>
        public virtual async Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId)
        {
            // An empty id marks a new record: the id, the timestamps, the creator and the owning
            // application are all set here and not taken from the caller.
            if (customerGroup.Id == Guid.Empty)
            {
                customerGroup.Id = Guid.NewGuid();
                customerGroup.CreatedOnDate = DateTime.Now;
                customerGroup.ApplicationId = applicationId;
                customerGroup.CreatedByUserId = actorId;
                customerGroup.LastModifiedOnDate = DateTime.Now;
                await _dataContext.ResCustomerGroup.AddAsync(customerGroup);
                if (customerGroup.ParentId.HasValue)
                {
                    // The parent lookup is not filtered by application. Update marks a found
                    // parent as modified, so the same SaveChangesAsync also writes it.
                    var parent = _dataContext.ResCustomerGroup.FirstOrDefault(x => x.Id == customerGroup.ParentId);
                    if (parent != null)
                    {
                        _dataContext.ResCustomerGroup.Update(parent);
                    }
                }
            }
            else
            {
                // Reads through GetAsync, so the stored record may come from the cache. A missing
                // record or one owned by another application throws.
                var item = await GetAsync(applicationId, customerGroup.Id);
                if (item == null || item.ApplicationId != applicationId)
                {
                    throw new ArgumentException(IResCustomerGroupRepository.Message_ResCustomerGroupNotFound);
                }
                // The creation fields are copied from the stored record, so a caller cannot change
                // them on update.
                customerGroup.CreatedOnDate = item.CreatedOnDate;
                customerGroup.CreatedByUserId = item.CreatedByUserId;
                // The object returned by the mapping replaces customerGroup, and the audit fields
                // below are stamped on that object.
                customerGroup = AutoMapperUtils.GetIgnoreNullMapper<ResPartnerEntity, ResPartnerEntity>().Map(customerGroup, item);
                customerGroup.ApplicationId = applicationId;
                customerGroup.LastModifiedOnDate = DateTime.Now;
                customerGroup.LastModifiedByUserId = actorId;
                _dataContext.ResCustomerGroup.Update(customerGroup);
            }
            // The cache is cleared only after the save succeeds. If SaveChangesAsync throws, the
            // cached entries stay as they were.
            await _dataContext.SaveChangesAsync();
            InvalidCache(customerGroup.Id);
            return customerGroup;
        }
        /// <summary>
        /// Thực hiện xóa bản ghi theo Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id)
        {
            // The entity is loaded with tracking, because Remove inside RecursiveDelete needs it.
            var customerGroup = await _dataContext.ResCustomerGroup.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (customerGroup == null)
            {
                throw new ArgumentException(IResCustomerGroupRepository.Message_ResCustomerGroupNotFound);
            }
            // Removes all descendants and then this record. Nothing reaches the database until the
            // save on the next line.
            RecursiveDelete(customerGroup, applicationId);
            await _dataContext.SaveChangesAsync();
            InvalidCache(customerGroup.Id);
            return customerGroup;
        }
        /// <summary>
        /// Thực hiện xóa bản ghi theo Id
        /// </summary>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Every id must exist. One missing id throws before Commit, and disposing the
            // transaction then rolls back all removals.
            using var transaction = _dataContext.Database.BeginTransaction();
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
                // Eviction runs only after Commit and covers the ids that were passed in.
                foreach (var id in deleteIds)
                {
                    InvalidCache(id);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including not-found, reaches the caller as an ArgumentException
                // that carries only the original message.
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Evicts both the record's own key and the master key.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var masterCacheKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(masterCacheKey);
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
        /// Depth first: for A→B→C, C is removed first, then B, then A. Each level runs a
        /// synchronous ToList query, and the removals are saved later by the caller.
        /// </summary>
        private void RecursiveDelete(Entities.ResCustomerGroup parent, Guid applicationId)
        {
            var entities = _dataContext.ResCustomerGroup.Where(x => x.ApplicationId == applicationId && x.ParentId == parent.Id).ToList();
            if (entities.Any())
            {
                foreach (var entity in entities)
                {
                    RecursiveDelete(entity, applicationId);
                }
            }
            _dataContext.ResCustomerGroup.Remove(parent);
        }
    }
}
