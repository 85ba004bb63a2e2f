namespace GALREVAN.BaseService.Entities
{
    /// <summary>
    /// A numbered document sequence: Prefix, NumberNext padded with zeros to Padding, then Suffix.
    /// </summary>
    public class Sequence
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Implementation { get; set; }
        public bool IsActive { get; set; }
        public string? Prefix { get; set; }
        public string? Suffix { get; set; }
        public int NumberNext { get; set; }
        public int NumberIncrement { get; set; }
        public int Padding { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
    }
}
