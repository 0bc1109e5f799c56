/*
 * Checks that a fresh start shows the modal login view, bound to a ModalLoginViewModel, as the
 * only shown controller.
 */
using System.Linq;
using FenleLio.Tests.Harness;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Views.Login;
using Xunit;

namespace FenleLio.Tests
{
    public class StartTests
    {
        [Fact]
        public async System.Threading.Tasks.Task StartedWithNoSavedUser_ShowsTheModalLogin()
        {
            using var app = await RunningApp.StartAsync();

            var view = app.WaitForView<ModalLoginView>();

            Assert.IsType<ModalLoginViewModel>(view.ViewModel);
            // Single fails if any other controller is shown alongside the modal.
            Assert.Single(RunningApp.OnMain(() => RunningApp.ShownControllers().ToList()));
        }
    }
}
