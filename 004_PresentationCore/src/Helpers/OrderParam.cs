/*
 * Nullable sort field and sort direction, both unset by default.
 */
namespace Presentation.Core.Helpers
{
    public class OrderParam
    {
        public Fields? OrderByField { get; set; }
        public OrderBy? OrderBy  { get; set; }
    }
}
