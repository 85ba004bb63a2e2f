/*
 * Implements the organization operations by forwarding every call to the repository passed into
 * the constructor, which is held in one readonly field. GetAllAsync is the only method that does
 * work of its own: it fills in missing paging values before the query goes on. Every other method
 * awaits the repository and hands back its result unchanged, and any exception it throws reaches
 * the caller.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.Organization
{
    public class OrganizationService : IOrganizationService
    {
        private readonly IOrganizationRepository _baseOrganizationRepository;
        /// <summary>
        /// The same repository instance serves every method for the lifetime of this service.
        /// </summary>
        public OrganizationService(IOrganizationRepository baseOrganizationRepository)
        {
            _baseOrganizationRepository = baseOrganizationRepository;
        }
        public async Task<Pagination<Entities.Organization>> GetAllAsync(Guid applicationId, OrganizationQueryModel queryModel)
        {  
            // Defaults apply only to values left null. For example, PageSize null with CurrentPage
            // 3 becomes PageSize 20 and CurrentPage 3, and these values are written back onto
            // queryModel before it is passed on.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;

            return await _baseOrganizationRepository.GetAllAsync(applicationId, queryModel);
        }

        /// <summary>
        /// Unlike GetAllAsync, no paging defaults are applied here, so queryModel reaches the
        /// repository as given.
        /// </summary>
        public async Task<Pagination<Entities.Organization>> GetFilterAsync(Guid applicationId, OrganizationQueryModel queryModel)
        {
            return await _baseOrganizationRepository.GetFilterAsync(applicationId, queryModel);
        }

        public async Task<Pagination<Entities.Organization>> GetAllByUserAsync(Guid applicationId, Guid userId, OrganizationQueryModel queryModel)
        {
            return await _baseOrganizationRepository.GetAllByUserAsync(applicationId, userId, queryModel);
        }

        public async Task<Entities.Organization> GetAsync(Guid applicationId, Guid id)
        {
            return await _baseOrganizationRepository.GetAsync(applicationId, id);
        }

        public async Task<Entities.Organization> GetByCodeAsync(Guid applicationId, string code)
        {
            return await _baseOrganizationRepository.GetByCodeAsync(applicationId, code);
        }

        public async Task<Entities.Organization> SaveAsync(Guid userId, Guid applicationId, Entities.Organization organization, Guid? oldParentId = null)
        {
            // oldParentId is forwarded as received and is null when the caller leaves it out.
            return await _baseOrganizationRepository.SaveAsync(userId, applicationId, organization, oldParentId); 
        }

        public async Task<Entities.Organization> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _baseOrganizationRepository?.DeleteAsync(applicationId, id);
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _baseOrganizationRepository.DeleteManyAsync(applicationId, deleteIds);
        }
        
    }
}
