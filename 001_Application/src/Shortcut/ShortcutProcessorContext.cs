/*
 * State shared by shortcut handlers: a fixed file path plus shortcut data, sign-in result and
 * credentials set later.
 */
using Domain;
using Domain.Shortcut;
using Application.Models;

namespace Application.Shortcut
{
	public class ShortcutProcessorContext
	{
		public ShortcutProcessorContext(string filePath)
		{
			FilePath = filePath;
		}

		public Credentials Credentials { get; set; }
		public string FilePath { get; }
		public ShortcutData ShortcutData { get; set; }
		public SignInResult SignInResult { get; set; }
	}
}
