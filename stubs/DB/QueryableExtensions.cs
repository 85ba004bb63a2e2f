// Stand-in for the GALREVAN.Framework DB library, which cannot be had here: paging over an EF Core
// query, with System.Linq.Dynamic.Core ordering by property name.
using System.Linq.Dynamic.Core;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Counts the query, orders it by sort when sort is set ("Name", or "-Name" descending) and
        /// returns page currentPage (from 1) of pageSize items.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string? sort)
        {
            var totalCount = await query.CountAsync();
            if (!string.IsNullOrWhiteSpace(sort))
            {
                query = sort.StartsWith('-') ? query.OrderBy(sort.Substring(1) + " descending") : query.OrderBy(sort);
            }
            var items = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T> { Items = items, TotalCount = totalCount, CurrentPage = currentPage, PageSize = pageSize };
        }
    }
}
