/*
 * Turns a sort on the Domain column into an OnSort event that carries Fields.DnsName and the
 * direction; other column keys are ignored.
 */
using Domain.CustomerDomain;
using Presentation.Core.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class DomainsTableDataSource : BaseTableViewDataSource<CustomerDomain>
    {
        protected override void Sort(string key, bool ascending)
        {
            if (key == "Domain")
            {
                OnSort?.Invoke(this, new SortParam(Fields.DnsName, ascending));
            }
        }
    }
}
