/*
 * Region name constants, each string equal to its own constant name. Every user of a region refers
 * to the same spelling, so changing a value changes it for all of them at once.
 */
namespace Presentation.Core.Helpers
{
    public static class RegionNames
    {
        public const string LOGIN_REGION = "LOGIN_REGION";
        public const string MAIN_REGION = "MAIN_REGION";
        public const string USER_PROFILE_REGION = "USER_PROFILE_REGION";
        public const string REFRESH_DATA_REGION = "REFRESH_DATA_REGION";
        public const string TIMEOUT_REGION = "TIMEOUT_REGION";
        public const string MAIN_BOTTOM_REGION = "MAIN_BOTTOM_REGION";
        public const string SETTINGS_REGION = "SETTINGS_REGION";
    }
}
