/*
 * Paging request for customer groups, where ParentId narrows GetFilterAsync to one parent's
 * children.
 */
using System;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.ViewModels;

public class ResCustomerGroupQueryModel : PaginationRequest
{
    public Guid? ParentId { get; set; }
}
