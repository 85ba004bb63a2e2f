// Stand-in for the GALREVAN.Framework and Metadata entity libraries, which cannot be had here: the
// types that BaseCategoryViewModel names. Nothing in this module reads their members.
namespace GALREVAN.Framework.Entities
{
    public interface INameEntity
    {
    }

    public interface IOrderEntity
    {
    }

    public interface IIsActiveEntity
    {
    }
}

namespace GALREVAN.Metadata.Entities
{
    public class MetadataValue
    {
    }
}
