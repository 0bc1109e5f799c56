/*
 * Carries the field to sort by and whether the order is ascending; the data sources send it with
 * their OnSort events.
 */
using Presentation.Core.Helpers;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class SortParam
    {
        public SortParam(Fields field, bool ascending)
        {
            Field = field;
            Ascending = ascending;
        }

        public Fields Field { get; set; }

        public bool Ascending { get; set; }
    }
}
