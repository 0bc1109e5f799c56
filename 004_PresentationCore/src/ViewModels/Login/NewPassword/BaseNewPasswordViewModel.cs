/*
 * Supplies the shared base for new-password screens. A subclass provides the two password fields
 * and the submit and back commands. This base ties changes in those fields to the submit command's
 * can-execute state, and it updates locally stored shortcut credentials after a password change.
 * The non-generic class fixes the navigation parameter to UpdatePasswordNavParam. Subscriptions
 * are added in ViewAppearing and removed in ViewDisappearing, so the abstract properties must
 * already return their objects by the time the view appears.
 */
using System;
using Application.Context;
using Application.Services.LoginApi;
using Application.Shortcut;
using Common.Validation.DataErrorValidation;
using Domain;
using MvvmCross.Commands;
using Presentation.Core.Mvvm;
using Presentation.Core.Services;
using Presentation.Core.ViewModels.Parameters;

namespace Presentation.Core.ViewModels.Login.NewPassword
{
    /// <summary>
    /// Fixes T to UpdatePasswordNavParam and overrides the parameterless Prepare with an empty
    /// body.
    /// </summary>
    public abstract class BaseNewPasswordViewModel : BaseNewPasswordViewModel<UpdatePasswordNavParam>
    {
        protected BaseNewPasswordViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService,
            IShortcutCredentialsService shortcutCredentialsService)
            : base(viewModelContext, passwordManagementApiService, shortcutCredentialsService)
        {
        }

        public override void Prepare()
        {
        }
    }

    public abstract class BaseNewPasswordViewModel<T> : BaseViewModel<T> where T : UpdatePasswordNavParam
    {
        protected readonly IPasswordManagementApiService PasswordManagementApiService;
        private readonly IShortcutCredentialsService _shortcutCredentialsService;
        protected readonly IDialogService DialogService;

        public abstract ValidatableObject<string> NewPassword { get; }
        public abstract ValidatableObject<string> ConfirmNewPassword { get; }
        public abstract IMvxAsyncCommand SetNewPasswordCommand { get; }
        public abstract IMvxAsyncCommand BackCommand { get; }
        public abstract bool IsUpdatePassword { get; }

        protected BaseNewPasswordViewModel(IViewModelContext viewModelContext,
            IPasswordManagementApiService passwordManagementApiService,
            IShortcutCredentialsService shortcutCredentialsService)
            : base(viewModelContext)
        {
            DialogService = viewModelContext.DialogService;

            PasswordManagementApiService = passwordManagementApiService;
            _shortcutCredentialsService = shortcutCredentialsService;
        }

        /// <summary>
        /// Only rewrites credentials that already exist for userName: when the read yields null,
        /// nothing is saved, so no new entry is created here. Otherwise the stored password is
        /// replaced and CreatedAt is reset to the current UTC time before saving. The Boolean
        /// results of both Try calls are not checked; the null test alone decides.
        /// </summary>
        protected void UpdateShortcutCredentials(string userName, string newPassword)
        {
            _shortcutCredentialsService
                .TryReadCredentials(out var credentials, userName);

            if (credentials is null)
                return;

            credentials.Password = newPassword;
            credentials.CreatedAt = DateTime.UtcNow;
            _shortcutCredentialsService
                .TrySaveCredentials(credentials);
        }

        /// <summary>
        /// nameof(NewPassword.Value) evaluates to just "Value", so this handler reacts to the Value
        /// property of either field it is attached to, including ConfirmNewPassword.
        /// </summary>
        private void RaiseSetNewPasswordCommand(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(NewPassword.Value))
                SetNewPasswordCommand.RaiseCanExecuteChanged();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Each attach here is undone in ViewDisappearing; without that pairing, repeated
            // appearances would stack handlers and raise the event several times per change.
            NewPassword.PropertyChanged += RaiseSetNewPasswordCommand;
            ConfirmNewPassword.PropertyChanged += RaiseSetNewPasswordCommand;
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            NewPassword.PropertyChanged -= RaiseSetNewPasswordCommand;
            ConfirmNewPassword.PropertyChanged -= RaiseSetNewPasswordCommand;
        }
    }
}
