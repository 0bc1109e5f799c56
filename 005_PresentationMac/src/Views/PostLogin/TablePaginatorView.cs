using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.PostLogin
{
    /// <summary>
    /// The paginator under the lists: it shows the pages the last load reported and sends the page
    /// and page size the user picks.
    /// </summary>
    [MvxFromStoryboard("PostLogin")]
    [Region("MAIN_BOTTOM_REGION")]
    [Register(nameof(TablePaginatorView))]
    public partial class TablePaginatorView : MvxViewController<TablePaginatorViewModel>
    {
        public TablePaginatorView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var set = this.CreateBindingSet<TablePaginatorView, TablePaginatorViewModel>();
            // The page count comes first, so the page buttons exist when the current page is set.
            set.Bind(Paginator).For(v => v.TotalPages).To(vm => vm.TotalPages);
            set.Bind(Paginator).For(v => v.CurrentPage).To(vm => vm.CurrentPage).TwoWay();
            set.Bind(Paginator).For(v => v.ItemsPerPage).To(vm => vm.ItemsPerPage).TwoWay();
            set.Bind(Paginator).For(v => v.Enable).To(vm => vm.Enable);
            set.Bind(Paginator).For(v => v.IsHidden).To(vm => vm.IsHidden);
            set.Apply();
        }
    }
}
