using System;

namespace Common.Enums
{
    /// <summary>
    /// Where a domain's accounts live. A hybrid domain holds both bits.
    /// </summary>
    [Flags]
    public enum DomainOrigin
    {
        FenleLio = 1,
        OnPremise = 2,
        Azure = 4,
        AzureAd = Azure,
        AzureAD = Azure,
        AD_AAD = OnPremise | Azure,
    }
}
