/*
 * Declares the data-access contract for customer groups, where every call is scoped by an
 * application id, list queries return paged results shaped by a query model, and saves record the
 * acting user's id.
 */
namespace GALREVAN.BaseService.Business
{
    using System;
    using System.Threading.Tasks;
    using GALREVAN.BaseService.Business.ViewModels;
    using GALREVAN.BaseService.Entities;
    using GALREVAN.Framework.Common;

    public interface IResCustomerGroupRepository
    {
        /// <summary>
        /// Interface constants need no instance, so callers and implementations can share this
        /// message key.
        /// </summary>
        public const string Message_ResCustomerGroupNotFound = "ResCustomerGroupNotFound";

        Task<Pagination<Entities.ResCustomerGroup>> GetFilterAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);

        Task<Entities.ResCustomerGroup> GetAsync(Guid applicationId, Guid id);

        Task<Pagination<Entities.ResCustomerGroup>> GetAllAsync(Guid applicationId, ResCustomerGroupQueryModel queryModel);

        Task<Entities.ResCustomerGroup> SaveAsync(Guid applicationId, Entities.ResCustomerGroup customerGroup, Guid actorId);

        Task<Entities.ResCustomerGroup> DeleteAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Unlike DeleteAsync, this reports the outcome for the whole id array as a single bool
        /// instead of returning the removed group.
        /// </summary>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
