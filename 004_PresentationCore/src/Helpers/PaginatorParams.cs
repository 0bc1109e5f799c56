/*
 * Paging, filtering and sort settings that render themselves as a URL query string by reflecting
 * over their public properties. Changing the search query resets paging to the first page.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Presentation.Core.Helpers
{
    public class PaginatorParams
    {
        string _searchQuery { get; set; }
        public int? PageNumber { get; set; }
        public int? PageSize { get; set; }
        public Kind? Kind { get; set; }

        public Assigned? Assigned { get; set; }
        public Fields? OrderByField { get; set; }
        public OrderBy? OrderBy { get; set; }
        public string SearchQuery
        {
            get { return _searchQuery; }
            set
            {
                // Any assignment, even of the same text, sets PageNumber back to 1.
                PageNumber = 1;
                _searchQuery = value;
            }
        }
        public bool? OnlyActiveDomains { get; set; }
        public string DomainId { get; set; }


        /// <summary>
        /// Each non-null public property becomes lowercase-name=escaped-value&amp;, with
        /// OrderByField folded into the orderby value; the trailing &amp; is cut off, or the lone ?
        /// when nothing is set. With only PageSize 10 set, the result is ?pagesize=10; with nothing
        /// set, an empty string.
        /// </summary>
        public override string ToString()
        {
            var props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var sb = new StringBuilder("?");
            foreach (var pi in props.Where(t => t.Name != nameof(OrderByField)))
            {
                var value = pi.GetValue(this)?.ToString();

                if (value != null)
                {
                    if (pi.Name == "OrderBy")
                    {
                        // The direction is prefixed with the lowercased field, and the space
                        // between them is escaped to %20 below.
                        value = OrderByField.ToString().ToLower() + " " + value.ToLower();
                    }

                    sb.Append($"{pi.Name.ToLower()}={Uri.EscapeDataString(value)}&");
                }
            }

            var result = sb.ToString();
            return result.Substring(0, result.Length - 1);
        }
    }
}
