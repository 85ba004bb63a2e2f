/*
 * Declares the organization operations offered to callers, with the same names, constant and
 * signatures as IOrganizationRepository, member for member. OrganizationService implements it by
 * passing each call to that repository.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.Organization
{
    public interface IOrganizationService
    {
        const string Message_OrganizationNotFound = "OrganizationNotFound";

        /// <summary>
        /// Calls to this method produce a compiler warning that points callers to GetAllAsync, but
        /// the method still works.
        /// </summary>
        [Obsolete("Use GetAll instead.")]
        Task<Pagination<Entities.Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel);
        Task<Pagination<Entities.Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel);
        Task<Pagination<Entities.Organization>> GetAllByUserAsync(Guid applicationId, Guid userId, OrganizationQueryModel queryModel);
        Task<Entities.Organization> GetAsync(Guid applicationId, Guid id);
        Task<Entities.Organization> GetByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// The user id is the first argument, ahead of applicationId, matching the repository's
        /// order.
        /// </summary>
        Task<Entities.Organization> SaveAsync(Guid userId, Guid applicationId, Entities.Organization organization, Guid? oldParentId = null);
        Task<Entities.Organization> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
