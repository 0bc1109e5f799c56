/*
 * Holds fixed values shared across the application: an MFA request timeout and an Azure AD scope
 * list as static fields, plus compile-time constants for input length limits, durations, the
 * remember-me period, connector file names and web addresses. Consumers read them directly, so
 * changing a value here changes every place that uses it.
 */
using System;

namespace Application
{
	public static class AppConstants
	{
		/// <summary>
		/// A const cannot hold a TimeSpan or an array, so these two are static readonly and are
		/// created once, when the class is first used.
		/// </summary>
		public static readonly TimeSpan MfaRequestTimeout = TimeSpan.FromSeconds(30);
		public static readonly string[] AzureAdScopes = new[] { "user.read" };

		public const int MAX_TIMEOUT_DURATION = 1440; // 1 day (24 * 60 = 1440 minutes);
		public const int SCREEN_RESOLUTION_MAX_LENGTH = 4;
		public const int SCREEN_RESOLUTION_MIN_LENGTH = 1;
		public const int ENCRYPTION_KEY_LENGTH = 16;
		public const int CONNECT_RDP_SESSION_DURATION_IN_SECONDS = 20;
		/// <summary>
		/// Stored as a double in seconds, unlike the TimeSpan timeout above, so the caller converts
		/// units itself.
		/// </summary>
		public const double RESET_PASSWORD_USING_SMS_SEND_CODE_INACTIVITY_DURATION = 60; // 60 seconds
		public const int RememberMeExpirationDays = 30;

		// MFA
		public const int MfaLength = 6;

		public const int PhoneNumberMinLength = 5;
		public const int PhoneNumberMaxLength = 11;

		public const int SmsPinMinLength = 4;
		public const int TrustedDeviceNoExpirationValue = 0;

		public const string SYSTEM_FOLDERS_NAME = "FenleLio";
		public const string HeadlessConnectorFileName = "TG.Windows.Connector.exe";
		public const string HeadlessConnectorArchiveName = "HeadlessConnector.zip";
		public const string SupportLink = "https://www.vendor.example/contact-us";
		public const string InstallSentryLink = "https://www.vendor.example/docs/installsentry";
		public const string FenleLioLink = "https://www.vendor.example";
		public const string FenleLioAddAppLink = "https://www.vendor.example/docs/addapp";
		public const string FenleLioManageAssignmentsLink = "https://www.vendor.example/docs/assignusertodesktop";
		public const string FenleLioAddCustomerDomain = "https://www.vendor.example/docs/addcustomerdomain";
		public const string FenleLioBlobStorageUrl = "https://storage.vendor.example";
		public const string AzureAdSignOutUrl = "https://login.microsoftonline.com/organizations/oauth2/v2.0/logout";
		public const string AddFenleLioSecureConnectLink = "https://www.vendor.example/docs/addsecureconnect";
	}
}
