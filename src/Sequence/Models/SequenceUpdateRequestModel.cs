/*
 * Patch request for a sequence: a null value or a blank string leaves that field as stored.
 */
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.BaseService.Business.Sequence.Models;

public class SequenceUpdateRequestModel
{
    /// <summary>
    /// Selects the sequence to patch; the id itself is never changed.
    /// </summary>
    public virtual Guid Id { get; set; }
   
    [StringLength(100)]
    public virtual string? Code { get; set; }

    [StringLength(1024)]
    public virtual string? Name { get; set; }

    [StringLength(100)]
    public virtual string? Implementation { get; set; }
    public virtual bool? IsActive { get; set; }

    [StringLength(100)]
    public virtual string? Prefix { get; set; }

    [StringLength(100)]
    public virtual string? Suffix { get; set; }

    /// <summary>
    /// Nullable, so that 0 can be written while null means the stored value is kept.
    /// </summary>
    public virtual int? NumberNext { get; set; }

    public virtual int? NumberIncrement { get; set; }
    public virtual int? Padding { get; set; }
}
