/*
 * Describes how the verification-code screen looks. The constructor sets the step state, title,
 * target phone or email and number of input cells. Each chained call turns on one display flag and
 * returns the same instance. No method clears a flag, so a config only gains options once built.
 */
using Presentation.Core.Helpers;

namespace Presentation.Core.ViewModels.Parameters
{
    public class EnterVerificationCodeViewConfig
    {
        public EnterVerificationCodeStepViewState StepViewState { get; }
        public string Title { get; }
        public string PhoneOrEmail { get; }
        public int CellCount { get; }
        public bool IsExtendedDescription { get; private set; }
        public bool ShouldShowButton { get; private set; }
        public bool ShouldShowTimer { get; private set; }
        public bool ShouldShowContact { get; private set; }
        public bool IsResetPasswordFlow { get; private set; }
        public bool IsVerificationCode { get; private set; }
        /// <summary>
        /// Unlike the flags above, this and IsEmail can be set by anyone after construction.
        /// </summary>
        public bool IsRegisteredAdmin { get; set; }
        public bool IsEmail { get; set; }

        /// <summary>
        /// isVerificationCode defaults to true when the argument is omitted.
        /// </summary>
        public EnterVerificationCodeViewConfig(EnterVerificationCodeStepViewState stepViewState, string title, string phoneOrEmail, int cellCount, bool isVerificationCode = true)
        {
            StepViewState = stepViewState;
            Title = title;
            PhoneOrEmail = phoneOrEmail;
            CellCount = cellCount;
            IsVerificationCode = isVerificationCode;
        }

        /// <summary>
        /// Returns this so calls chain; for example, new
        /// EnterVerificationCodeViewConfig(...).ShowTimer().ShowButton() sets both flags on one
        /// object.
        /// </summary>
        public EnterVerificationCodeViewConfig SetResetPasswordFlow()
        {
            IsResetPasswordFlow = true;

            return this;
        }

        public EnterVerificationCodeViewConfig EnableExtendedDescription()
        {
            IsExtendedDescription = true;

            return this;
        }

        public EnterVerificationCodeViewConfig ShowButton()
        {
            ShouldShowButton = true;

            return this;
        }

        public EnterVerificationCodeViewConfig ShowTimer()
        {
            ShouldShowTimer = true;

            return this;
        }

        public EnterVerificationCodeViewConfig ShowContact()
        {
            ShouldShowContact = true;

            return this;
        }
    }
}
