using System.Threading.Tasks;
using FenleLio.Tests.Harness;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Xunit;

namespace FenleLio.Tests
{
    public class AzureAdTests
    {
        [Fact]
        public async Task AzureAdUser_SignsInThroughTheBrowser()
        {
            using var app = await RunningApp.StartAsync();
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", "azure@fabrikam.test");
            RunningApp.Click(modal, "LoginButton");

            var azure = app.WaitForView<AzureAdLoginView>();
            RunningApp.Click(azure, "LoginButton");

            app.WaitForView<PostLoginShellView>();
            app.Server.WaitForLine(line => line == "[signin] azure@fabrikam.test", 0, "the server's sign-in");
        }
    }
}
