/*
 * Carries the login state, PIN hash and screen config to the verification-code step. It has two
 * public constructor shapes: one takes a phone number with its country code, the other the last
 * digits of a code. Both chain to a constructor that sets the shared values, so the fields the
 * chosen constructor does not set keep their defaults.
 */
using Common.Enums;

namespace Presentation.Core.ViewModels.Parameters
{
    public class EnterVerificationCodeNavModel
    {
        public bool IsAddOptionFlow { get; set; }
        /// <summary>
        /// Reads through LoginParameter, so it throws if the model was built with a null login
        /// parameter.
        /// </summary>
        public bool IsEmailType => LoginParameter.MfaType == MfaType.Email;
        public string PhoneNumber { get; }
        public int CountryCode { get; }
        public string PinHash { get; }
        public string LastDigitCode { get; }
        public LoginParameter LoginParameter { get; }
        public EnterVerificationCodeViewConfig ViewConfig { get; }

        public EnterVerificationCodeNavModel(LoginParameter loginParameter, string pinHash, int countryCode, string phoneNumber, EnterVerificationCodeViewConfig viewConfig)
            : this(loginParameter, pinHash, viewConfig)
        {
            CountryCode = countryCode;
            PhoneNumber = phoneNumber;
        }

        public EnterVerificationCodeNavModel(LoginParameter loginParameter, string pinHash, string lastDigitCode, EnterVerificationCodeViewConfig viewConfig)
            : this(loginParameter, pinHash, viewConfig)
        {
            LastDigitCode = lastDigitCode;
        }

        public EnterVerificationCodeNavModel(LoginParameter loginParameter, string pinHash, EnterVerificationCodeViewConfig viewConfig)
        {
            PinHash = pinHash;
            LoginParameter = loginParameter;
            ViewConfig = viewConfig;
        }
    }
}
