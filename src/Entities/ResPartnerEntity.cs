namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// Fields shared by the partner records of one application, kept as a tree through ParentId.
    /// </summary>
    public class ResPartnerEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; } = string.Empty;
        public Guid? ParentId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
    }

    public class ResCustomerGroup : ResPartnerEntity
    {
    }

    public class Organization : ResPartnerEntity
    {
        public string Code { get; set; } = string.Empty;
        public bool HasChild { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// 1 - customer, 2 - supplier, 3 - both.
        /// </summary>
        public int? Loai { get; set; }
    }
}
