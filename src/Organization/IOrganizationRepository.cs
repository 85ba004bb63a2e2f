/*
 * Declares the data-access contract for organizations within one application. It covers paged
 * queries, either across the application or for one user, lookup by id or by code, saving, and
 * single or bulk deletion. OrganizationService forwards each of its methods to an implementation
 * of this interface.
 */
using GALREVAN.Framework.Common;
using Entities = GALREVAN.BaseService.Entities;

namespace GALREVAN.BaseService.Business.Organization
{
    public interface IOrganizationRepository
    {
        const string Message_OrganizationNotFound = "OrganizationNotFound";

        [Obsolete("Use GetAll instead.")]
        Task<Pagination<Entities.Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel);
        Task<Pagination<Entities.Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel);
        Task<Pagination<Entities.Organization>> GetAllByUserAsync(Guid applicationId, Guid userId, OrganizationQueryModel queryModel);
        Task<Entities.Organization> GetAsync(Guid applicationId, Guid id);
        Task<Entities.Organization> GetByCodeAsync(Guid applicationId, string code);
        /// <summary>
        /// The acting user's id comes first here, before applicationId, and oldParentId may be left
        /// out, which passes null.
        /// </summary>
        Task<Entities.Organization> SaveAsync(Guid userId, Guid applicationId, Entities.Organization organization, Guid? oldParentId = null);
        Task<Entities.Organization> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
