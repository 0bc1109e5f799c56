/*
 * Maps the sort key from a clicked Apps table column to a SortParam on a domain field and raises
 * OnSort with it; the keys are the ones AppsView gives its column sort descriptors, and any other
 * key raises nothing.
 */
using Presentation.Core.Helpers;
using Presentation.Mac.Views.PostLogin.Helpers.Base;
using Presentation.Mac.Views.PostLogin.Helpers.TableViews;
using Domain.PublishedApp;

namespace Presentation.Mac.Views.PostLogin.Helpers.TableDataSource
{
    public class AppsTableDataSource : BaseTableViewDataSource<CustomerPublishedApp>
    {
        /// <summary>
        /// Both known keys end the method right after raising OnSort, so at most one event fires
        /// per call.
        /// </summary>
        protected override void Sort(string key, bool ascending)
        {
            switch (key)
            {
                // The Name column sorts by the app name.
                case "Name":
                    OnSort?.Invoke(this, new SortParam(Fields.AppName, ascending));
                    return;

                // The Group Name column sorts on the resource name field.
                case "GroupName":
                    OnSort?.Invoke(this, new SortParam(Fields.ResourceName, ascending));
                    break;
                // Unknown keys, including those of columns without a sort prototype, leave the
                // current order unchanged.
                default:
                    return;
            }
        }
    }
}
