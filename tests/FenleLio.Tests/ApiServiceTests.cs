using System;
using System.Linq;
using System.Threading.Tasks;
using Application.Context;
using Application.Dto;
using Application.Helpers;
using Application.Services.BrandingApi;
using Application.Services.LoginApi;
using Application.Services.MachinesApi;
using Application.Services.RdpConfigurationApi;
using Application.User;
using Common.Enums;
using Common.Exceptions;
using Common.Network;
using Domain.Rdp;
using FenleLio.Tests.Harness;
using Xunit;

namespace FenleLio.Tests
{
    /// <summary>
    /// The client's API services, built on an HttpClientProvider as Setup builds them, against the
    /// server stand-in.
    /// </summary>
    public class ApiServiceTests
    {
        /// <summary>
        /// The one password the sign-in helper and the flows below use for their test accounts.
        /// </summary>
        private const string Password = "Passw0rd!";
        /// <summary>
        /// A domain id that the RDP configuration and branding tests both pass to the server.
        /// </summary>
        private static readonly Guid Contoso = Guid.Parse("10000000-0000-0000-0000-000000000002");

        /// <summary>
        /// Validation comes before authentication, as in the login flows below. The same provider
        /// is returned, so every service built on it sends its calls as the signed-in user.
        /// </summary>
        private static async Task<HttpClientProvider> SignedIn(ServerStandIn server, string login)
        {
            var provider = new HttpClientProvider(server.BaseUrl);
            var api = new LoginApiService(provider);
            await api.PerformSignInValidationAsync(login);
            Assert.True((await api.AuthenticateUserAsync(login, Password, null)).CanLogin);
            return provider;
        }

        [Fact]
        public async Task Login_WithEmailedCode_LoadsTheUser_AndAWrongPasswordIsABadPasswordInput()
        {
            using var server = new ServerStandIn();
            var provider = new HttpClientProvider(server.BaseUrl);
            var api = new LoginApiService(provider);
            var users = new UserService(api, null, provider, provider);
            const string login = "user@contoso.test";

            // Validation through UserService also sets the role in ApplicationContext.Instance,
            // which the third assertion reads.
            var signIn = await users.PerformSigninValidationWithCheckAsync(login);
            Assert.True(signIn.IsMfaEnabled && signIn.IsMfaPinSetup);
            Assert.Equal(MfaType.Email, signIn.MfaType);
            Assert.Equal(Roles.CustomerUser, ApplicationContext.Instance.UserRole);

            // A wrong password with a placeholder code is reported as a BadPassword input error,
            // not as a code error.
            var wrong = await Assert.ThrowsAsync<NotValidUserInputException>(() =>
                users.LoginUserAsync(new LoginModel { UserName = login, Password = "wrong", UserMfa = "000000" }));
            Assert.Equal(LoginErrorType.BadPassword, wrong.LoginErrorType);

            // The mark is taken before the code is requested and is later handed to WaitForCode
            // with the login and the channel.
            var mark = server.Mark();
            await users.RequestMfaCodeAsync(signIn.UserId);
            // A second request straight after the first is refused as too rapid.
            await Assert.ThrowsAsync<RapidRequestException>(() => users.RequestMfaCodeAsync(signIn.UserId));
            // A gateway in front of the service answers with its own plain error page.
            var gateway = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the URL below.
            gateway.Start();
            _ = gateway.AcceptTcpClientAsync().ContinueWith(accepted =>
            {
                // The request is read and dropped before the reply is written. The declared length
                // of 24 matches the body: 6 characters for the opening tag, 11 for the text and 7
                // for the closing tag.
                using var stream = accepted.Result.GetStream();
                stream.Read(new byte[4096]);
                stream.Write(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Type: text/html\r\nContent-Length: 24\r\nConnection: close\r\n\r\n<html>Bad Gateway</html>"));
            });
            var gatewayError = await Assert.ThrowsAsync<ApiResponseException>(() =>
                new LoginApiService(new HttpClientProvider($"http://127.0.0.1:{((System.Net.IPEndPoint)gateway.LocalEndpoint).Port}/")).RequestMfaCodeAsync(signIn.UserId));
            // The exception message has to be the text of the HTML error page, not a status code.
            Assert.Equal("Bad Gateway", gatewayError.Message);
            gateway.Stop();
            // The code of the first request is the one that counts, because the mark was taken
            // before it.
            var code = server.WaitForCode(login, "email", mark);
            await users.LoginUserAsync(new LoginModel { UserName = login, Password = Password, UserMfa = code, ShouldDropRememberMe = false });
            Assert.Equal(login, ApplicationContext.Instance.UserInfo.Email);

            // After logout the provider's session is no longer accepted, so reading the user info
            // fails.
            Assert.True(await api.LogoutAsync());
            await Assert.ThrowsAsync<ApiResponseException>(() => api.GetUserInfoAsync());
            ApplicationContext.Instance.Flush();
        }

        [Fact]
        public async Task SignInValidation_RefusesBlockedRemoteAndUnknownUsers_AndAnExpiredPasswordIsReported()
        {
            using var server = new ServerStandIn();
            var provider = new HttpClientProvider(server.BaseUrl);
            var api = new LoginApiService(provider);
            var users = new UserService(api, null, provider, provider);

            await Assert.ThrowsAsync<LimitedAccessException>(() => users.PerformSigninValidationWithCheckAsync("blocked@contoso.test"));
            await Assert.ThrowsAsync<LoginException>(() => users.PerformSigninValidationWithCheckAsync("remote@contoso.test"));
            await Assert.ThrowsAsync<LoginException>(() => users.PerformSigninValidationWithCheckAsync("nobody@contoso.test"));

            // Validation has to come first, so that AuthenticateUserAsync can report the expired
            // password.
            await api.PerformSignInValidationAsync("expired@contoso.test");
            await Assert.ThrowsAsync<PasswordExpiredException>(() => api.AuthenticateUserAsync("expired@contoso.test", Password, null));
            ApplicationContext.Instance.Flush();
        }

        [Fact]
        public async Task PasswordReset_BySmsCode_SetsTheNewPassword_AndAnUnreachableDirectoryIsReported()
        {
            using var server = new ServerStandIn();
            var api = new PasswordManagementApiService(new HttpClientProvider(server.BaseUrl));
            var reset = Guid.Parse("20000000-0000-0000-0000-00000000000b");

            // The options show a masked phone number, and only its last four digits are visible.
            Assert.EndsWith("9876", (await api.GetResetPasswordOptionsAsync(reset)).PhoneMask);
            await Assert.ThrowsAsync<NotValidUserInputException>(() => api.GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(reset, "1111"));
            var mark = server.Mark();
            var hash = await api.GetResetPasswordSmsHashByLastFourPhoneDigitsAsync(reset, "9876");
            await api.ValidateResetPasswordSmsCodeAsync(reset, hash, server.WaitForCode("reset@contoso.test", "sms", mark));
            // A successful reset returns an empty string.
            Assert.Equal(string.Empty, await api.ResetPasswordAsync(reset, "N3wPassword"));

            // The reset has replaced Password, so using it as the current password is refused with
            // the server's message.
            var wrongOld = await Assert.ThrowsAsync<ApiResponseException>(() => api.ChangePasswordAsync(reset, Password, "Other1234"));
            Assert.Equal("The current password is incorrect.", wrongOld.Message);
            await api.ChangePasswordAsync(reset, "N3wPassword", "Other1234");

            // A second reset id, which the test's name describes as an unreachable directory,
            // gives a SentryCommunicationException.
            await Assert.ThrowsAsync<SentryCommunicationException>(() =>
                api.GetResetPasswordOptionsAsync(Guid.Parse("20000000-0000-0000-0000-00000000000e")));
        }

        [Fact]
        public async Task ResetMfa_ByPhoneCode_ClearsTheSetUp_AndRepeatedWrongDigitsHitTheAttemptsLimit()
        {
            using var server = new ServerStandIn();
            var provider = new HttpClientProvider(server.BaseUrl);
            var login = new LoginApiService(provider);
            var api = new ResetMfaApiService(provider);
            const string admin = "admin@contoso.test";
            await login.PerformSignInValidationAsync(admin);

            var mark = server.Mark();
            // The hash returned here must be paired with the texted code. A wrong code with the
            // same hash is refused first.
            var hash = await api.VerifyPhoneNumberAsync("1234");
            var code = server.WaitForCode(admin, "sms", mark);
            await Assert.ThrowsAsync<ApiResponseException>(() => api.ResetMfaAsync(ResetMfaDto.Create(admin, hash, "wrong")));
            await api.ResetMfaAsync(ResetMfaDto.Create(admin, hash, code));
            // After the reset, validation reports that no MFA PIN is set up any more.
            Assert.False((await login.PerformSignInValidationAsync(admin)).IsMfaPinSetup);

            // Attempts 1 to 4 with wrong digits each fail with an ApiResponseException, and the
            // fifth hits the attempts limit.
            for (var attempt = 1; attempt < 5; attempt++)
                await Assert.ThrowsAsync<ApiResponseException>(() => api.VerifyPhoneNumberAsync("0000"));
            await Assert.ThrowsAsync<AttemptsLimitExceededException>(() => api.VerifyPhoneNumberAsync("0000"));
        }

        [Fact]
        public async Task SetupMfa_ByTextMessage_AcceptsOnlyTheSentCode_AndAForeignEmailIsRefused()
        {
            using var server = new ServerStandIn();
            var provider = new HttpClientProvider(server.BaseUrl);
            var api = new SetupMfaApiService(provider);
            var tech = Guid.Parse("20000000-0000-0000-0000-000000000005");
            const string login = "sptech@northwind.test";

            // The country list is keyed by country code, and each entry carries its dial code.
            Assert.Equal("+1", (await api.GetCountriesListAsync())["US"].DialCode);
            // An email that is not the technician's own login is refused.
            await Assert.ThrowsAsync<ApiResponseException>(() => api.RequestVerificationCodeByEmailAsync("other@northwind.test", tech));

            var mark = server.Mark();
            var sent = await api.RequestVerificationCodeByTextMessageAsync("5550107777", 1, tech);
            var sms = new SmsVerificationDto { Username = login, PhoneCountryCode = 1, Phone = "5550107777", MfaHash = sent.PinHash, MfaPin = "wrong" };
            Assert.False(await api.VerifySmsPinAsync(sms));
            // The channel key joins the country code and the number: 1 and 5550107777 give
            // sms:+15550107777.
            sms.MfaPin = server.WaitForCode(login, "sms:+15550107777", mark);
            Assert.True(await api.VerifySmsPinAsync(sms));
            // Once verified, the account's MFA type is SMS, as a fresh validation on the same
            // provider shows.
            Assert.Equal(MfaType.Sms, (await new LoginApiService(provider).PerformSignInValidationAsync(login)).MfaType);
        }

        [Fact]
        public async Task TrustedDevice_IsStored_AndSignsInOnlyFromThatDevice()
        {
            using var server = new ServerStandIn();
            const string login = "personal@fenlelio.test";
            var api = new TrustedDeviceApiService(await SignedIn(server, login));

            // Before anything is stored, the account has no trusted device id.
            Assert.Null((await api.GetTrustedDeviceIdAsync()).DeviceId);
            Assert.True(await api.SetTrustedDeviceIdAsync("device-1"));
            Assert.Equal("device-1", (await api.GetTrustedDeviceIdAsync()).DeviceId);

            // This sign-in uses a fresh provider, with no session, built from the encrypted
            // password and a device id.
            var shortcut = new TrustedDeviceApiService(new HttpClientProvider(server.BaseUrl));
            Assert.True((await shortcut.AuthenticateUserWithTrustedDeviceAsync(login, HybridEncryptionService.EncryptData(Password + "_tgp__tgp_device-1"))).CanLogin);
            // The same password with a device id other than the stored one is flagged as an
            // incorrect trusted device instead of signing in.
            Assert.True((await shortcut.AuthenticateUserWithTrustedDeviceAsync(login, HybridEncryptionService.EncryptData(Password + "_tgp__tgp_device-2"))).IsIncorrectTrustedDeviceId);

            // The trusted device calls are refused for this other account.
            var notAllowed = new TrustedDeviceApiService(await SignedIn(server, "techuser@northwind.test"));
            await Assert.ThrowsAsync<ApiResponseException>(() => notAllowed.GetTrustedDeviceIdAsync());
        }

        [Fact]
        public async Task Machines_ArePaged_AndConnectWithTheSealedPassword_ButNotWhenOffline()
        {
            using var server = new ServerStandIn();
            const string login = "techuser@northwind.test";
            var api = new MachinesApiService(await SignedIn(server, login));

            // With page size 2 the first page holds two hostnames in ascending order, while
            // TotalCount still counts all 9 machines.
            var page = await api.LoadCustomerMachinesAsync("?pagenumber=1&pagesize=2&orderby=hostname%20asc", default);
            Assert.Equal(new[] { "CON-POOL", "CON-SRV01" }, page.Result.Select(machine => machine.Hostname));
            Assert.Equal(9, page.Pagination.TotalCount);

            // The password is sealed by the server first, and the returned hash is what the
            // connector URI call takes.
            var hash = await api.SecureEncryptAsync(Password);
            var uri = await api.GetConnectorUriAsync(Guid.Parse("30000000-0000-0000-0000-000000000021"), login, hash);
            Assert.Equal("rdp", uri.Scheme);
            // A machine that is offline gives no URI and throws instead.
            await Assert.ThrowsAsync<MachineIsOfflineException>(() =>
                api.GetConnectorUriAsync(Guid.Parse("30000000-0000-0000-0000-000000000012"), login, hash));
        }

        [Fact]
        public async Task RdpConfiguration_OfDomainAndUser_IsSavedReadAndReset_AndAForeignDomainIsRefused()
        {
            using var server = new ServerStandIn();
            var api = new RdpConfigurationApiService(await SignedIn(server, "techuser@northwind.test"));

            Assert.Equal("northwind.test", (await api.GetAssignedDomainAsync()).DnsName);
            // The domains are sorted before comparing, so the order the server returns them in
            // does not matter.
            Assert.Equal(new[] { "contoso.test", "fabrikam.test", "litware.test" }, (await api.GetCustomerDomainsAsync()).Select(d => d.DnsName).OrderBy(n => n));

            var configuration = await api.GetRdpConfigurationForDomainAsync(Contoso);
            Assert.Equal(1920, configuration.DesktopWidth);
            configuration.DesktopWidth = 1024;
            await api.UpdateDomainsRdpConfigurationAsync(configuration, new[] { Contoso });
            Assert.Equal(1024, (await api.GetRdpConfigurationForDomainAsync(Contoso)).DesktopWidth);
            await api.ResetRdpConfigurationAsync(Contoso);
            // After the reset, the configuration hashes equal to the client's own default
            // configuration.
            Assert.Equal(RdpConfiguration.PrepareDefaultConfiguration().GetHashCode(), (await api.GetRdpConfigurationForDomainAsync(Contoso)).GetHashCode());

            // The configuration still carries width 1024, and here it is saved for the user, not
            // the domain.
            await api.UpdateUserRdpConfigurationAsync(configuration);
            Assert.Equal(1024, (await api.ReceiveConfigurationForUserAsync(Guid.Parse("20000000-0000-0000-0000-000000000006"))).DesktopWidth);

            // A random domain id is one this account does not administer, so it is refused with
            // the server's message.
            var refused = await Assert.ThrowsAsync<ApiResponseException>(() => api.GetRdpConfigurationForDomainAsync(Guid.NewGuid()));
            Assert.Equal("You do not administer this domain.", refused.Message);
        }

        [Fact]
        public async Task Branding_OfADomain_IsRead_AndAnUnknownDomainGivesNone()
        {
            using var server = new ServerStandIn();
            var api = new BrandingApiService(new HttpClientProvider(server.BaseUrl));

            var branding = await api.GetBrandingAsync(Contoso);
            Assert.True(branding.IsActive);
            Assert.Equal("Springfield", branding.ContactInformation.City);
            // An unknown domain gives null instead of an exception.
            Assert.Null(await api.GetBrandingAsync(Guid.NewGuid()));
        }
    }
}
