using GALREVAN.BaseService.Business.ViewModels;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;

namespace GALREVAN.BaseService.Business;

public interface IOrganizationRepository
{
    const string Message_OrganizationNotFound = "OrganizationNotFound";

    [Obsolete("Use GetAll instead.")]
    Task<Pagination<Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel);

    Task<Pagination<Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel);
    Task<Pagination<Organization>> GetAllByUserAsync(
        Guid applicationId,
        Guid userId,
        OrganizationQueryModel queryModel);
    Task<Organization> GetAsync(Guid applicationId, Guid id);
    Task<Organization> GetByCodeAsync(Guid applicationId, string code);
    Task<Organization> SaveAsync(Guid userId, Guid applicationId, Organization organization, Guid? oldParentId = null);
    Task<Organization> DeleteAsync(Guid applicationId, Guid id);
    Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
}
