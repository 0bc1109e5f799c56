using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Application.Helpers;
using Common.Enums;
using Domain.PublishedApp;
using FenleLio.Tests.Harness;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin.SpUser;
using Presentation.Mac.Controls;
using Presentation.Mac.Views.Login;
using Presentation.Mac.Views.PostLogin;
using Presentation.Mac.Views.PostLogin.CustomerUser;
using Presentation.Mac.Views.PostLogin.Helpers.Cells;
using Presentation.Mac.Views.PostLogin.PersonalUser;
using Presentation.Mac.Views.PostLogin.SPUser;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// The lists of the post-login shell as each kind of user gets them: rows as the server holds
    /// them, search, sort, filters, refresh, the paginator and the empty pages.
    /// </summary>
    public class ListTests
    {
        [Fact]
        public async Task PersonalUser_SeesOwnComputers_SearchesAndRefreshes()
        {
            // Disposing the app at the end of the test quits the program, kills the server process
            // and deletes the temporary home folder.
            using var app = await RunningApp.StartAsync();
            SignIn(app, "personal@fenlelio.test");
            // The personal user lands on the computers page straight after the password step; no
            // one-time code is asked for.
            var page = app.WaitForView<PersonalMachinesView>();

            // Over the limit of two active computers, the third is shown offline.
            WaitRows(app, page, "HOME-LAPTOP [ImageSingleMachine] | online [icon] | 127.0.1.11 [icon]",
                "OLD-DESKTOP [ImageSingleMachine] | online [icon] | 127.0.1.12 [icon]", "PERSONAL-PC [ImageSingleMachine] | offline [icon] | 127.0.1.10 [icon]");
            Assert.Equal("My Computers (3)", RunningApp.Outlet<NSTextField>(page, "AllComputersLabel").StringValue);
            // The X-Pagination answer of the load reached the paginator: one page of all three rows.
            var paginator = RunningApp.Outlet<TablePaginator>(app.WaitForView<TablePaginatorView>(), "Paginator");
            // The four paginator properties are read in one main-thread call and compared as a
            // single tuple.
            Assert.Equal((1, 1, 3, true), RunningApp.OnMain(() => (paginator.TotalPages, paginator.CurrentPage, paginator.ItemsPerPage, paginator.Hidden)));

            RunningApp.Type(page, "ComputerSearchTextField", "desk");
            WaitRows(app, page, "OLD-DESKTOP [ImageSingleMachine] | online [icon] | 127.0.1.12 [icon]");
            RunningApp.Type(page, "ComputerSearchTextField", "nothing like it");
            // With no expected rows, WaitRows waits for an empty table; Rows also returns an empty
            // array when no table is visible.
            WaitRows(app, page);
            Assert.Contains("No results found", RunningApp.OnMain(() => Texts(page)));

            // Clearing the search brings back the full, unfiltered list of three rows.
            RunningApp.Type(page, "ComputerSearchTextField", "");
            WaitRows(app, page, "HOME-LAPTOP [ImageSingleMachine] | online [icon] | 127.0.1.11 [icon]",
                "OLD-DESKTOP [ImageSingleMachine] | online [icon] | 127.0.1.12 [icon]", "PERSONAL-PC [ImageSingleMachine] | offline [icon] | 127.0.1.10 [icon]");
            var refresh = app.WaitForView<RefreshDataView>();
            RunningApp.Click(refresh, "RefreshButton");
            // The toast is searched for in every visible window, not only inside the page.
            app.WaitUntil(() => RunningApp.ShownViews<NSTextField>().Any(label => label.StringValue == "System data is updated"), "the refresh toast");
            // Only the local date part of the sync time is checked, so the time of day on the
            // label does not matter.
            Assert.StartsWith("Last synced: " + DateTime.Now.ToString("MM-dd-yy"), RunningApp.Outlet<NSTextField>(refresh, "MessageLabel").StringValue);

            // A search typed just before the page goes away runs without an error.
            var errors = new System.IO.StringWriter();
            var console = Console.Error;
            // Standard error is captured so anything written while the page is torn down can be
            // checked for the word "exception".
            Console.SetError(errors);
            RunningApp.Type(page, "ComputerSearchTextField", "desk");
            RunningApp.Click(app.WaitForView<UserProfileView>(), "UserMenuButton");
            RunningApp.Click(app.WaitForView<UserProfileMenuView>(), "SignOutButton");
            app.WaitForView<ModalLoginView>();
            // The pause gives the pending search time to run after the sign-out has replaced the
            // page.
            System.Threading.Thread.Sleep(1000);
            Console.SetError(console);
            Assert.DoesNotContain("exception", errors.ToString());

            // A free personal user with no computers is pointed to the BASIC plan's onboarding.
            SignIn(app, "free@fenlelio.test");
            var empty = app.WaitForView<PersonalMachinesView>();
            // Texts skips hidden fields, so the message only counts once the empty page is
            // actually shown.
            app.WaitUntil(() => Texts(empty).Contains("No computers reporting in"), "the empty page");
            Assert.Contains(RunningApp.OnMain(() => Texts(empty)), text => text.Contains(" BASIC onboarding steps"));
        }

        [Fact]
        public async Task CustomerUser_SeesDomainComputersAndOwnApps_SortsByName()
        {
            using var app = await RunningApp.StartAsync();
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", "user@contoso.test");
            RunningApp.Click(modal, "LoginButton");
            var login = app.WaitForView<LoginView>();
            RunningApp.Type(login, "PasswordTextField", "Passw0rd!");
            // The mark is taken before the click, so WaitForCode only considers code lines the
            // server writes after it.
            var mark = app.Server.Mark();
            RunningApp.Click(login, "CodeTextField");
            // The code is the last space-separated word of the server's "[code] login channel"
            // console line.
            RunningApp.Type(login, "CodeTextField", app.Server.WaitForCode("user@contoso.test", "email", mark));
            RunningApp.Click(login, "LoginButton");

            var machines = app.WaitForView<CustomerMachinesView>();
            WaitRows(app, machines, "CON-POOL [ImageGroupMachines] | online [icon] | 127.0.2.13 [icon]",
                "CON-WS01 [ImageSecureConnectMachine] | online [icon] | 127.0.2.11 [icon]", "CON-WS02 [ImageSingleMachine] | offline [icon] | 127.0.2.12 [icon]");

            RunningApp.Click(machines, "GeneralMyAppsButton");
            var apps = app.WaitForView<CustomerAppsView>();
            // Calculator's icon is the server's picture; Notepad has none and gets the empty icon.
            WaitRows(app, apps, "Calculator [icon] | CON-POOL [icon]", "Notepad [ImageEmptyAppIcon] | CON-POOL [icon]");
            Assert.Equal("My Apps (2)", RunningApp.Outlet<NSTextField>(apps, "MyAppsLabel").StringValue);

            UserInput.ClickColumnHeader(Column(apps, "Name"));
            // The rows start in name order, so a click on the Name header is expected to reverse
            // them.
            WaitRows(app, apps, "Notepad [ImageEmptyAppIcon] | CON-POOL [icon]", "Calculator [icon] | CON-POOL [icon]");

            RunningApp.Click(apps, "BackButton");
            app.WaitForView<CustomerMachinesView>();
        }

        [Fact]
        public async Task SpTechUser_WalksOwnListsAndCustomerDomains()
        {
            using var app = await RunningApp.StartAsync();
            SignIn(app, "techuser@northwind.test");
            var shell = app.WaitForView<PostLoginShellView>();
            var machines = app.WaitForView<SPMachinesView>();
            // The computer-kind filter starts on pooled computers, which this user has none of.
            var refresh = app.WaitForView<RefreshDataView>();
            // Waiting for the load to finish and a sync time to be set keeps the empty-row check
            // below from passing merely because nothing has loaded yet.
            app.WaitUntil(() => !machines.ViewModel.IsBusy && refresh.ViewModel.LastSyncDateTime != default, "the first load");
            WaitRows(app, machines);
            var kindFilter = RunningApp.Outlet<FenleLioTextField>(RunningApp.Outlet<NSViewController>(machines, "TableViewController"), "FilterTextField");
            UserInput.Click(kindFilter);
            // The popup row index is taken to be the numeric value of Kind.All.
            UserInput.ChooseRow(RunningApp.Outlet<NSTableView>(RunningApp.OnMain(() => kindFilter.ComboBoxPopupView), "InnerTableView"), (int)Kind.All);
            WaitRows(app, machines, "NW-ADMIN01 [ImageSingleMachine] | online [icon] | 127.0.3.21 [icon]");

            RunningApp.Click(machines, "GeneralMyAppsButton");
            WaitRows(app, app.WaitForView<SPAppsView>(), "Admin Console [icon] | NW-ADMIN01 [icon]");

            RunningApp.Click(shell, "CustomerDomainsButton");
            var domains = app.WaitForView<SPDomainsView>();
            // Applications | Computers | Domain | Users; the inactive domain is left out.
            WaitRows(app, domains, "contoso.test [icon] | 5 [icon] | 3 [icon] | 9 [icon]", "fabrikam.test [icon] | 2 [icon] | 1 [icon] | 2 [icon]", "litware.test [icon] | 1 [icon] | 0 [icon] | 0 [icon]");
            // The tabs are shown on the domains list and hidden on a single domain's computer and
            // app pages, as the later checks show.
            Assert.False(TabsHidden(shell));
            UserInput.ClickColumnHeader(Column(domains, "Domain"));
            WaitRows(app, domains, "litware.test [icon] | 1 [icon] | 0 [icon] | 0 [icon]", "fabrikam.test [icon] | 2 [icon] | 1 [icon] | 2 [icon]", "contoso.test [icon] | 5 [icon] | 3 [icon] | 9 [icon]");

            // After the reversed sort, row index 2 is contoso.test (litware, fabrikam, contoso),
            // so its computers open.
            UserInput.ChooseRow(Table(domains), 2);
            var domainMachines = app.WaitForView<SPDomainMachinesView>();
            WaitRows(app, domainMachines, "CON-POOL [ImageGroupMachines] | online [icon] | 127.0.2.13 [icon]");
            Assert.True(TabsHidden(shell));

            RunningApp.Click(domainMachines, "AppsTabButton");
            var domainApps = app.WaitForView<SPDomainAppsView>();
            WaitRows(app, domainApps, "Calculator [icon] | CON-POOL [icon]", "Notepad [ImageEmptyAppIcon] | CON-POOL [icon]", "Payroll [ImageEmptyAppIcon] | CON-SRV01 [icon]");
            // The customer app answer's user counts survive the mapping.
            Assert.Equal(new[] { 3, 1, 1 }, RunningApp.OnMain(() => domainApps.ViewModel.DataSource.Select(a => a.NumberOfUsers).ToArray()));
            Assert.True(TabsHidden(shell));

            RunningApp.Click(domainApps, "ComputersButton");
            RunningApp.Click(app.WaitForView<SPDomainMachinesView>(), "BackButton");
            domains = app.WaitForView<SPDomainsView>();
            Assert.False(TabsHidden(shell));

            // A domain without app publishing has the empty apps page.
            WaitRows(app, domains, "contoso.test [icon] | 5 [icon] | 3 [icon] | 9 [icon]", "fabrikam.test [icon] | 2 [icon] | 1 [icon] | 2 [icon]", "litware.test [icon] | 1 [icon] | 0 [icon] | 0 [icon]");
            UserInput.ChooseRow(Table(domains), 2);
            // The DomainName condition keeps the wait from matching the contoso page that was
            // shown before.
            RunningApp.Click(app.WaitForView<SPDomainMachinesView>(view => view.ViewModel.DomainName == "litware.test"), "AppsTabButton");
            var emptyApps = app.WaitForView<SPDomainAppsView>(view => view.ViewModel.DomainName == "litware.test");
            app.WaitUntil(() => Texts(emptyApps).Contains("No apps reporting in"), "the empty apps page");
            Assert.Contains("Please check Active Directory or add apps", RunningApp.OnMain(() => Texts(emptyApps)));
            // Rows returns an empty array when the page has no visible table.
            Assert.Empty(RunningApp.OnMain(() => Rows(emptyApps)));
        }

        [Fact]
        public void ListQuery_CarriesOnlySetParameters_AndANewSearchStartsAtPageOne()
        {
            var paginator = new PaginatorParams { PageNumber = 3, PageSize = 10, Kind = Kind.Pooled, Assigned = Assigned.My, OrderByField = Fields.AppName, OrderBy = OrderBy.Desc };
            // Each set parameter is lower-cased in its key, and the order field and direction are
            // joined by an encoded space.
            Assert.Equal("?pagenumber=3&pagesize=10&kind=Pooled&assigned=My&orderby=appname%20desc", paginator.ToString());

            paginator.SearchQuery = "a b&c";
            // Setting SearchQuery sends page 3 back to 1, and the space and ampersand in the
            // search text are percent-encoded.
            Assert.Equal("?pagenumber=1&pagesize=10&kind=Pooled&assigned=My&orderby=appname%20desc&searchquery=a%20b%26c", paginator.ToString());
            // A PaginatorParams with nothing set gives an empty string, with no leading question
            // mark.
            Assert.Equal("", new PaginatorParams().ToString());
        }

        [Fact]
        public void RoleGroups_AreTestedByAnyOfTheirBits()
        {
            Assert.True(Roles.FreePersonalUser.IsPersonalUser());
            // A combined value counts as personal as long as any personal bit is set.
            Assert.True((Roles.PersonalUser | Roles.CustomerUser).IsPersonalUser());
            // No role at all is no personal user.
            Assert.False(Roles.none.IsPersonalUser());
            Assert.False(Roles.CustomerUser.IsPersonalUser());
        }

        /// <summary>
        /// Drives the sign-in flow without a one-time code: the email in the modal, then the fixed
        /// test password on the password page.
        /// </summary>
        private static void SignIn(RunningApp app, string login)
        {
            var modal = app.WaitForView<ModalLoginView>();
            RunningApp.Type(modal, "EmailTextField", login);
            RunningApp.Click(modal, "LoginButton");
            var password = app.WaitForView<LoginWithoutMfaView>();
            RunningApp.Type(password, "PasswordTextField", "Passw0rd!");
            RunningApp.Click(password, "LoginButton");
        }

        private static bool TabsHidden(PostLoginShellView shell) => RunningApp.Outlet<NSView>(shell, "TabsView").Hidden;

        private static IEnumerable<NSView> Descendants(NSView view) => new[] { view }.Concat(view.Subviews.SelectMany(Descendants));

        /// <summary>
        /// Takes the first table in the page even if it is hidden, whereas Rows picks the first
        /// visible one.
        /// </summary>
        private static NSTableView Table(NSViewController page) => RunningApp.OnMain(() => Descendants(page.View).OfType<NSTableView>().FirstOrDefault());

        /// <summary>
        /// Single throws when no column, or more than one, has that title.
        /// </summary>
        private static NSTableColumn Column(NSViewController page, string title) => RunningApp.OnMain(() => Table(page).TableColumns().Single(c => c.Title == title));

        private static List<string> Texts(NSViewController page) =>
            Descendants(page.View).OfType<NSTextField>().Where(f => !f.HiddenOrHasHiddenAncestor).Select(f => f.StringValue).ToList();

        /// <summary>
        /// The rows on screen, their cells in column order: the text, then the picture's name (or
        /// "icon" for a picture made from data); the Connect column is left out.
        /// </summary>
        private static string[] Rows(NSViewController page)
        {
            // Hidden tables are skipped, so a page that swaps tables is read from the one on
            // screen.
            var table = Descendants(page.View).OfType<NSTableView>().FirstOrDefault(t => !t.HiddenOrHasHiddenAncestor);
            if (table == null)
                return Array.Empty<string>();
            // GetRowView with false only returns row views the table has already made; it does not
            // create new ones.
            return Enumerable.Range(0, (int)table.RowCount).Select(r => table.GetRowView(r, false)).Select(row => string.Join(" | ",
                Enumerable.Range(0, (int)row.NumberOfColumns).Select(c => row.ViewAtColumn(c)).OfType<NSTableCellView>().Where(cell => cell is not ConnectCell)
                    .Select(cell => cell.TextField.StringValue + (cell.ImageView?.Image == null ? "" : $" [{cell.ImageView.Image.Name ?? "icon"}]")))).ToArray();
        }

        private static void WaitRows(RunningApp app, NSViewController page, params string[] expected)
        {
            try
            {
                // The condition is re-checked every 50 ms for up to 30 seconds.
                app.WaitUntil(() => Rows(page).SequenceEqual(expected), "rows");
            }
            catch (TimeoutException)
            {
                // On a timeout the rows are read once more, and Assert.Equal reports the expected
                // and actual rows line by line instead of a bare timeout.
                Assert.Equal(string.Join("\n", expected), string.Join("\n", RunningApp.OnMain(() => Rows(page))));
            }
        }
    }
}
