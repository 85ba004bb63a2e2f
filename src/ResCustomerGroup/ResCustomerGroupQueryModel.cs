/*
 * Adds an optional ParentId to the framework's paging request.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.ResCustomerGroup
{
    public class ResCustomerGroupQueryModel : PaginationRequest
    {
        public Guid? ParentId { set; get; }
    }
}
