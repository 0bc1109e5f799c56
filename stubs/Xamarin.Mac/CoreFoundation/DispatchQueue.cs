// Stand-in for Xamarin.Mac: Grand Central Dispatch queues. The main queue is the stand-in main loop; other queues run
// their work on the thread pool.
using System;
using System.Threading.Tasks;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        private readonly bool _isMain;

        private DispatchQueue(string label, bool isMain)
        {
            Label = label;
            _isMain = isMain;
        }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue("com.apple.main-thread", true);

        public string Label { get; }

        public void DispatchAsync(Action action)
        {
            if (_isMain) AppKit.MainLoop.Post(action);
            else Task.Run(action);
        }
    }
}
