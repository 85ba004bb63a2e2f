/*
 * Passes each customer group call straight to the repository with the same arguments and returns
 * its result unchanged. Paging defaults, caching, application scoping, recursive deletes and the
 * not-found ArgumentException all come from the repository.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;
namespace GALREVAN.BaseService.Business.ResCustomerGroup
{
    public class ResCustomerGroupService : IResCustomerGroupService
    {
        private readonly IResCustomerGroupRepository _resCustomerGroupRepository;
        public ResCustomerGroupService(IResCustomerGroupRepository resCustomerGroupRepository)
        {
            _resCustomerGroupRepository = resCustomerGroupRepository;
        }
        /// <summary>
        /// The repository fills in default paging on queryModel, so the caller's object is changed
        /// by this call.
        /// </summary>
        public async Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            return await _resCustomerGroupRepository.GetFilterAsync(applicationId, queryModel);
        }
        public async Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id)
        {
            return await _resCustomerGroupRepository.GetAsync(applicationId, id);
        }

        /// <summary>
        /// The result may come from the cache, and the text and parent filters of queryModel have
        /// no effect here.
        /// </summary>
        public async Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel)
        {
            return await _resCustomerGroupRepository.GetAllAsync(applicationId, queryModel);
        }
        /// <summary>
        /// An empty Id inserts a new record. Any other Id updates the stored record of this
        /// application or throws if there is none.
        /// </summary>
        public async Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId)
        {
            return await _resCustomerGroupRepository.SaveAsync(applicationId, customerGroup, actorId);
        }
        public async Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _resCustomerGroupRepository.DeleteAsync(applicationId, id);
        }

        /// <summary>
        /// Returns true when every id and its descendants were deleted. Any failure throws an
        /// ArgumentException instead of returning false.
        /// </summary>
        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _resCustomerGroupRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }
}
