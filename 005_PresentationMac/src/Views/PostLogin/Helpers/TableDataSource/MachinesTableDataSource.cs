/*
 * Only the Computer Type column can be sorted: it raises OnSort with Fields.MachineType and the
 * chosen direction, and other keys do nothing.
 */
using Domain.Machine;
using Presentation.Core.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class MachinesTableDataSource : BaseTableViewDataSource<Machine>
    {
        protected override void Sort(string key, bool ascending)
        {
            if (key == "Computer Type")
            {
                OnSort?.Invoke(this, new SortParam(Fields.MachineType, ascending));
            }
        }
    }
}
