/*
 * Response for a saved sequence, mapped from the entity by SequenceService.SaveAsync.
 */
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.BaseService.Business.Sequence.Models;

public class SequenceCreatedResponseModel
{
    public virtual Guid Id { get; set; }

    [StringLength(100)]
    public virtual string Code { get; set; }

    [StringLength(1024)]
    public virtual string Name { get; set; }

    [StringLength(100)]
    public virtual string Implementation { get; set; }

    public virtual bool IsActive { get; set; }

    [StringLength(100)]
    public virtual string? Prefix { get; set; }

    [StringLength(100)]
    public virtual string? Suffix { get; set; }

    /// <summary>
    /// Counter value that the next issued number will show; issuing adds NumberIncrement to it.
    /// </summary>
    public virtual int NumberNext { get; set; }

    public virtual int NumberIncrement { get; set; }
    /// <summary>
    /// Minimum digit count; shorter numbers are zero-filled on the left and longer ones are kept
    /// whole.
    /// </summary>
    public virtual int Padding { get; set; }

    /// <summary>
    /// Giá trị Sequence sau khi MapStartID và nối chuỗi, ko lưu xuống database
    /// </summary>

    public string Value { get; set; }
}
