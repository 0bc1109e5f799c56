/*
 * Declares MFA setup calls: loading a string-keyed dictionary of countries, requesting a
 * verification code by email or by text message, sending new MFA data and verifying an SMS PIN.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Models;
using Application.Dto;

namespace Application.Services.LoginApi
{
    public interface ISetupMfaApiService
    {
        Task<Dictionary<string, CountryDto>> GetCountriesListAsync();
        
        Task<MfaVerificationCodeDto> RequestVerificationCodeByEmailAsync(string userEmail, Guid userId, CancellationToken cancellationToken = default);
        
        Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(string phoneNumber, int dialCode, Guid userId, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// This overload adds an isMfaSetup flag; the shorter text-message overload has no such
        /// parameter.
        /// </summary>
        Task<MfaVerificationCodeDto> RequestVerificationCodeByTextMessageAsync(string phoneNumber, int dialCode, bool isMfaSetup, Guid userId, CancellationToken cancellationToken = default);
        
        Task<bool> SendNewMfaAsync(MfaDataDto data, CancellationToken cancellationToken = default);

        Task<bool> VerifySmsPinAsync(SmsVerificationDto verificationModel, CancellationToken cancellationToken = default);
    }
}
