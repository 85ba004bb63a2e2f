// Stand-in for the GALREVAN.Framework common library, which cannot be had here: paging types and
// AutoMapper helpers, with the members this module uses.
using AutoMapper;

namespace GALREVAN.Framework.Common
{
    public class PaginationRequest
    {
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public List<string>? ListTextSearch { get; set; }
        /// <summary>
        /// A property name, "-" first for descending, such as "Name" or "-Name".
        /// </summary>
        public string? Sort { get; set; }
    }

    public class Pagination<T>
    {
        public List<T> Items { get; set; } = new List<T>();
        public int TotalCount { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }

    public static class AutoMapperUtils
    {
        public static IMapper GetMapper<TSource, TDestination>()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()).CreateMapper();
        }

        /// <summary>
        /// A mapper that leaves a destination member alone where the source member is null.
        /// </summary>
        public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()
                .ForAllMembers(options => options.Condition((source, destination, member) => member != null))).CreateMapper();
        }
    }
}
