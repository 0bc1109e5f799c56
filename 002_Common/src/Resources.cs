namespace Common
{
    /// <summary>
    /// The user-facing strings that the other parts read by name.
    /// </summary>
    public static class Resources
    {
        public static string ExceptionMessage_BlockedAccountFromLogin => "Your account is blocked. Please contact your administrator.";

        public static string DialogTitle_Warning => "Warning";

        public static string DialogTitle_LicenseAgreement => "License Agreement";

        public static string EULA => "By connecting you accept the End User License Agreement of this service. The software is provided as is, for use by licensed users of your organisation only.";

        public static string DialogMessage_NoInternetConnection => "No internet connection. Please check your network and try again.";

        /// <summary>
        /// Format string; {0} is the application version.
        /// </summary>
        public static string PoweredByLabel => "Powered by FenleLio v{0}";

        /// <summary>
        /// Format string; {0} is the current year.
        /// </summary>
        public static string CopyrightInfoLabel => "Copyright © {0} FenleLio. All rights reserved.";
    }
}
