/*
 * Declares the operations for paging, reading, saving and deleting organizations, each scoped to
 * an application id. It also provides a shared message key for the not-found case.
 */
using GALREVAN.BaseService.Business.ViewModels;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business;

public interface IOrganizationRepository
{
    const string Message_OrganizationNotFound = "OrganizationNotFound";

    /// <summary>
    /// Callers of GetFilterAsync get a compiler warning pointing them to the GetAll query, which
    /// takes the same application id and query model.
    /// </summary>
    [Obsolete("Use GetAll instead.")]
    Task<Pagination<Entities.Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel);

    Task<Pagination<Entities.Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel);
    Task<Pagination<Entities.Organization>> GetAllByUserAsync(
        Guid applicationId,
        Guid userId,
        OrganizationQueryModel queryModel);
    Task<Entities.Organization> GetAsync(Guid applicationId, Guid id);
    Task<Entities.Organization> GetByCodeAsync(Guid applicationId, string code);
    Task<Entities.Organization> SaveAsync(Guid userId, Guid applicationId, Entities.Organization organization, Guid? oldParentId = null);
    Task<Entities.Organization> DeleteAsync(Guid applicationId, Guid id);
    Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
}
