/*
 * Gets an Azure AD access token for a named user, either interactively in the system browser or
 * silently from a cached account, then signs in to the server with that token after
 * HybridEncryptionService encrypts it. The MSAL client is built once, on first use. Each cache
 * access loads the stored cache from the credentials manager first and writes it back after a
 * change. Sign-out drops the cached account and opens the authority's logout address.
 * AppSettings.AzureAd must be set before the first call, because building the client reads its
 * ClientId and RedirectUri directly.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Helpers;
using Application.Services.Credentials;
using Application.User;
using Microsoft.Identity.Client;

namespace Application.Services.AzureAd
{
    /// <summary>
    /// Signs the user in to Azure AD in the system browser, or silently from the cached account,
    /// and then to the server with the token, hybrid-encrypted. MSAL's user token cache is kept in
    /// secure storage, so a signed-in user is signed in silently at the next start.
    /// </summary>
    public class AzureAdAuthenticationService : IAzureAdAuthenticationService
    {
        /// <summary>
        /// Appended to the authority to sign out, and cut from AzureAdSignOutUrl to get the default
        /// authority: an address ending in /X/oauth2/v2.0/logout gives one ending in /X.
        /// </summary>
        private const string SignOutPath = "/oauth2/v2.0/logout";

        private readonly IUserService _userService;
        private readonly IPlatformService _platformService;
        private readonly ICredentialsManager _credentialsManager;
        /// <summary>
        /// Null until Client first builds it; that one client then serves every later call.
        /// </summary>
        private IPublicClientApplication _client;

        public AzureAdAuthenticationService(IUserService userService, IPlatformService platformService, ICredentialsManager credentialsManager)
        {
            _userService = userService;
            _platformService = platformService;
            _credentialsManager = credentialsManager;
        }

        /// <summary>
        /// The authority is a setting; by default it is the one whose sign-out address the app
        /// names.
        /// </summary>
        private static string Authority => AppSettings.AzureAd?.Authority ?? AppConstants.AzureAdSignOutUrl.Replace(SignOutPath, string.Empty);

        private IPublicClientApplication Client => _client ??= CreateClient();

        private IPublicClientApplication CreateClient()
        {
            var client = PublicClientApplicationBuilder
                .Create(AppSettings.AzureAd.ClientId)
                .WithAuthority(Authority)
                // The authority's own endpoints are used as they are, whatever its host.
                .WithInstanceDiscovery(false)
                .WithRedirectUri(AppSettings.AzureAd.RedirectUri)
                .Build();
            // Each access starts by replacing MSAL's in-memory cache with the copy in secure
            // storage.
            client.UserTokenCache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(_credentialsManager.GetAzureAdTokenCache()));
            client.UserTokenCache.SetAfterAccess(args =>
            {
                // Only a changed cache is written back, so plain token reads don't rewrite
                // storage.
                if (args.HasStateChanged)
                    _credentialsManager.SetAzureAdTokenCache(args.TokenCache.SerializeMsalV3());
            });
            return client;
        }

        public async Task AuthenticateAsync(string username, CancellationToken cancellationToken = default)
        {
            // The hint pre-fills the username; any MSAL exception propagates, and the server
            // sign-in is then skipped.
            var result = await Client.AcquireTokenInteractive(AppConstants.AzureAdScopes)
                .WithLoginHint(username)
                .WithUseEmbeddedWebView(false)
                .WithSystemWebViewOptions(new SystemWebViewOptions
                {
                    OpenBrowserAsync = uri =>
                    {
                        // The delegate returns as soon as the platform is asked to open the page.
                        _platformService.OpenURL(uri.AbsoluteUri);
                        return Task.CompletedTask;
                    }
                })
                .ExecuteAsync(cancellationToken)
                .ConfigureAwait(false);

            await SignInAsync(username, result, cancellationToken).ConfigureAwait(false);
        }

        public async Task SignOutAsync(string username)
        {
            // The logout page opens even when no cached account matches.
            var account = await FindAccountAsync(username).ConfigureAwait(false);
            if (account != null)
                await Client.RemoveAsync(account).ConfigureAwait(false);

            _platformService.OpenURL(Authority + SignOutPath);
        }

        public async Task<bool> TryAuthenticateInSilentModeAsync(string username, CancellationToken cancellationToken = default)
        {
            // Without a matching cached account a silent token can't be had, so the caller gets
            // false rather than an exception.
            var account = await FindAccountAsync(username).ConfigureAwait(false);
            if (account == null)
                return false;

            // Only MSAL's need for user interaction maps to false; other MSAL errors and server
            // sign-in errors propagate.
            try
            {
                var result = await Client.AcquireTokenSilent(AppConstants.AzureAdScopes, account)
                    .ExecuteAsync(cancellationToken)
                    .ConfigureAwait(false);
                await SignInAsync(username, result, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (MsalUiRequiredException)
            {
                return false;
            }
        }

        private async Task<IAccount> FindAccountAsync(string username)
        {
            var accounts = await Client.GetAccountsAsync().ConfigureAwait(false);
            // Matched ignoring case; the first of several matches is used, and null comes back
            // when none match.
            return accounts.FirstOrDefault(account => string.Equals(account.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        private Task SignInAsync(string username, AuthenticationResult result, CancellationToken cancellationToken)
        {
            // Only the access token goes to the server, encrypted for the server's RSA key.
            return _userService.LoginAzureAdUserAsync(username, HybridEncryptionService.EncryptData(result.AccessToken), cancellationToken);
        }
    }
}
