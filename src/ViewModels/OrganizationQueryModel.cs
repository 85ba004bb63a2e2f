/*
 * Adds organization-specific filters on top of the paging and sorting fields inherited from
 * PaginationRequest. Each filter is nullable so callers can leave it unset.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GALREVAN.Framework.Common;
 
 //Organization
namespace GALREVAN.BaseService.Business.ViewModels;

public class OrganizationQueryModel:PaginationRequest
    {
        public int? Loai { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentCode { get; set; }
        public bool? HasChild { get; set; }
        public IList<Guid> Ids { get; set; }
        public string Type { get; set; }
    }
