/*
 * Two plain data carriers for sequences: one pairs a code with a generated value, and one
 * describes a sequence's settings along with a value. Data-annotation validation checks the
 * StringLength limits on its text fields.
 */
using System.ComponentModel.DataAnnotations;
namespace GALREVAN.BaseService.Business.Models;

public class NextSequenceModel
{
    public string Code { get; set; }
    public string Value { get; set; }
}

public class SequenceCreatedResponseModel
{
    public virtual System.Guid Id { get; set; }

    [StringLength(100)]
    public virtual string Code { get; set; }

    [StringLength(1024)]
    public virtual string Name { get; set; }

    [StringLength(100)]
    public virtual string Implementation { get; set; }

    public virtual bool IsActive { get; set; }

    [StringLength(100)]
    public virtual string Prefix { get; set; }

    [StringLength(100)]
    public virtual string Suffix { get; set; }

    public virtual int NumberNext { get; set; }

    public virtual int NumberIncrement { get; set; }

    public virtual int Padding { get; set; }

    /// <summary>
    /// Unlike the other members, Value is not virtual, so subclasses or proxies cannot override it.
    /// </summary>
    public string Value { get; set; }
}
