/*
 * Passes the login state to the MFA options screen, plus whether an AD email is set up.
 */
namespace Presentation.Core.ViewModels.Parameters
{
    public class MfaOptionsNavModel
    {
        public bool IsAdEmailSetup { get; set; }
        public LoginParameter LoginParameter { get; set; }
    }
}
