/*
 * Initializes AppKit, then runs the application's main loop.
 */
using AppKit;

namespace Presentation.Mac
{
    public static class MainClass
    {
        public static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
