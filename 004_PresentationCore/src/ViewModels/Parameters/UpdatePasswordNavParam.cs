/*
 * Carries the old password and login parameter to a password update.
 */
namespace Presentation.Core.ViewModels.Parameters
{
    public class UpdatePasswordNavParam
    {
        public string OldPassword { get; set; }
        public LoginParameter LoginNavigationParameter { get; set; }
    }
}
