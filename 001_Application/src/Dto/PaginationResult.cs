/*
 * Pairs one page of items with its pagination info.
 */
using System.Collections.Generic;
using Domain;

namespace Application.Dto
{
    public class PaginationResult<T>
    {
        /// <summary>
        /// Neither property is null here: the list starts empty and the pagination info is fresh.
        /// </summary>
        public PaginationResult()
        {
            Result = new List<T>();
            Pagination = new PaginationInfo();
        }

        /// <summary>
        /// Stores both arguments as given, with no null check.
        /// </summary>
        public PaginationResult(IEnumerable<T> result, PaginationInfo pagination)
        {
            Result = result;
            Pagination = pagination;
        }

        public IEnumerable<T> Result { get; set; }
        public PaginationInfo Pagination { get; set; }
    }
}
