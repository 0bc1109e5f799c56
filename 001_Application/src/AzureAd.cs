/*
 * Azure AD client settings, assignable only inside this assembly.
 */
namespace Application
{
	public class AzureAd
	{
		public string ClientId { get; internal set; }
		public string RedirectUri { get; internal set; }
		public string Authority { get; internal set; }
	}
}
