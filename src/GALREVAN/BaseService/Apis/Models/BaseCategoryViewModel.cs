/*
 * Category data model with length and required-field limits, a parent/children tree of the same
 * type, and attached metadata values, exposed through the name, order and active-flag entity
 * interfaces.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.BaseService.Apis.Models
{
    public class BaseCategoryViewModel : INameEntity, IOrderEntity, IIsActiveEntity
    {
        public virtual Guid CategoryId { get; set; }

        /// <summary>
        /// Nullable, so a category can exist without a parent id.
        /// </summary>
        public virtual Guid? ParentId { get; set; }

        [MaxLength(255)]
        public virtual string? ParentPath { get; set; }

        /// <summary>
        /// Required and MaxLength are checked only where data annotation validation runs, not when
        /// the property is set.
        /// </summary>
        [Required]
        [MaxLength(255)]
        public virtual string Name { get; set; }

        [MaxLength(400)]
        public virtual string DisplayName { get; set; }

        [Required]
        [MaxLength(20)]
        public virtual string Type { get; set; }

        [Required]
        [MaxLength(255)]
        public virtual string Alias { get; set; }

        public virtual string Detail { get; set; }

        public virtual string Description { get; set; }

        public virtual int? Order { get; set; }

        public bool IsActive { get; set; }

        public virtual byte Status { get; set; }

        [MaxLength(256)]
        public virtual string? ImageUrl { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        /// <summary>
        /// Nothing in this class keeps ParentId equal to Parent.CategoryId; both are set
        /// independently.
        /// </summary>
        public virtual BaseCategoryViewModel? Parent { get; set; }

        public virtual List<BaseCategoryViewModel>? Children { get; set; }
    }
}
