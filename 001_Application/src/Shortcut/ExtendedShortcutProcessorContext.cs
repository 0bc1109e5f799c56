/*
 * Shortcut context with an added login-passed flag and branding details, built from a file path.
 */
using Application.Models;

namespace Application.Shortcut
{
	public class ExtendedShortcutProcessorContext : ShortcutProcessorContext
	{
		public bool IsLoginPassed { get; set; }
		public BrandingModel BrandingInfo { get; set; }

		public ExtendedShortcutProcessorContext(string filePath)
			: base(filePath)
		{
		}
	}
}
