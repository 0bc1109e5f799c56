namespace Domain
{
    /// <summary>
    /// The page that a list answer holds, read from the answer's X-Pagination header.
    /// </summary>
    public class PaginationInfo
    {
        public int CurrentPage { get; set; }

        public int PageSize { get; set; }

        public int TotalCount { get; set; }

        public int TotalPages { get; set; }

        public int AllMachinesCount { get; set; }

        public int AssignedMachinesCount { get; set; }
    }
}
