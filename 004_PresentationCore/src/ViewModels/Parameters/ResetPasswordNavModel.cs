/*
 * Builds the list of reset methods for the reset-password screen from a reset-options DTO, keeping
 * the masked phone and email for display.
 */
using System.Collections.Generic;
using Application.Dto;
using Common.Enums;

namespace Presentation.Core.ViewModels.Parameters
{
    public class ResetPasswordNavModel
    {
        public bool IsRegisteredAdmin { get; set; }
        public string PhoneMask { get; set; }
        public string EmailMask { get; set; }
        /// <summary>
        /// Created once in the constructor and only appended to, so calling
        /// InitResetPasswordNavParams twice adds each entry again.
        /// </summary>
        public IList<MfaType> Permissions { get; }

        public ResetPasswordNavModel()
        {
            Permissions = new List<MfaType>();
        }

        public ResetPasswordNavModel InitResetPasswordNavParams(ResetPasswordOptionsDto resetPasswordOptions)
        {
            EmailMask = resetPasswordOptions.EmailMask;
            PhoneMask = resetPasswordOptions.PhoneMask;

            // Entries are added in the order Code, TextMessage, Email. For example, MFA reset
            // available plus a non-blank phone mask but a blank email mask give [Code,
            // TextMessage].
            if (resetPasswordOptions.IsResetByMfaAvailable)
            {
                Permissions.Add(MfaType.Code);
            }

            if (!string.IsNullOrWhiteSpace(resetPasswordOptions.PhoneMask))
            {
                Permissions.Add(MfaType.TextMessage);
            }

            if (!string.IsNullOrWhiteSpace(resetPasswordOptions.EmailMask))
            {
                Permissions.Add(MfaType.Email);
            }

            return this;
        }
    }

}
