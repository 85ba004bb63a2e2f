/*
 * Declares the data-access contract for customer groups within one application. It covers filtered
 * and full paged queries, lookup by id, saving with the acting user's id, and single or bulk
 * deletion by id.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.ResCustomerGroup
{
    public interface IResCustomerGroupRepository
    {
        const string Message_ResCustomerGroupNotFound = "ResCustomerGroupNotFound";

        Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);
        Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id);
        Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);
        /// <summary>
        /// Unlike the organization SaveAsync, the actor id comes last here, after the entity.
        /// </summary>
        Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId);
        Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
