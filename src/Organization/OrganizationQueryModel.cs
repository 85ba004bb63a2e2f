/*
 * Carries the filters for an organization listing request on top of the paging fields it inherits
 * from PaginationRequest. Every filter is a nullable value or a reference, so a caller can leave
 * any of them unset. The code here only holds values and applies no defaults or checks.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
namespace GALREVAN.BaseService.Business.Organization
{
    public class OrganizationQueryModel : PaginationRequest
    {
        /// <summary>
        /// Loại nhà cung cấp, khách hàng
        ///1 - Loại khách hàng - 2 - Loại nhà cung cấp - 3 Cả 2 loại
        /// </summary>
        public int? Loai { get; set; }
        /// <summary>
        /// Mã PartnerId cha
        /// </summary>
        public Guid? ParentId { get; set; }
        public string ParentCode { get; set; }
        /// <summary>
        /// Has child
        /// </summary>
        public bool? HasChild { get; set; }
        /// <summary>
        /// Ids
        /// </summary>
        public IList<Guid> Ids { get; set; }
        /// <summary>
        /// Type
        /// </summary>
        public string Type { get; set; }
    }
}
