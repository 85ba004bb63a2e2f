/*
 * Declares the customer group operations offered to callers, mirroring
 * IResCustomerGroupRepository's constant and signatures member for member.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.ResCustomerGroup
{
    public interface IResCustomerGroupService
    {
        const string Message_ResCustomerGroupNotFound = "ResCustomerGroupNotFound";

        /// <summary>
        /// Unlike the organization GetFilterAsync, this one carries no Obsolete attribute.
        /// </summary>
        Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);
        Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id);
        Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);
        Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId);
        Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
