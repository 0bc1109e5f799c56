/*
 * Declares fetching RDP application parameters for a machine and application from a base URL, and
 * signing RDP file content with a key.
 */
using System;
using System.Threading.Tasks;
using Application.Dto;

namespace Application.Services.RdpSessionConfigurationApi
{
    public interface IRdpSessionConfigurationApiService
    {
        Task<RdpApplicationParametersDto> GetApplicationParametersAsync(string baseUrl, Guid machineId, string applicationName);

        Task<string> SignRdpFileContent(string rdpContent, string signingKey);
    }
}
