/*
 * Holds the login state passed between authentication screens: the credentials and email, which
 * MFA and reset options apply, and masked phone and email values for display.
 */
using Common.Enums;
using Domain;

namespace Presentation.Core.ViewModels.Parameters
{
    public class LoginParameter
    {
        public string Email { get; set; }
        public bool IsMfaPinSetup { get; set; }
        public bool IsMfaEnabled { get; set; }
        public bool IsRememberMeEnabled { get; set; }
        public bool IsResetMfaAvailable { get; set; }
        public bool IsAdPasswordResetAvailable { get; set; }
        public Credentials Credentials { get; set; }
        public bool IsPhoneSetup { get; set; }
        public string PhoneMask { get; set; }
        public string EmailMask { get; set; }
        public MfaType MfaType { get; set; }
    }
}
