// Stand-in for Xamarin.Mac: NSNotification and NSNotificationCenter; code posts, observers are called on the posting thread
// (or on the given queue).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj, NSDictionary userInfo = null)
        {
            Name = name;
            Object = obj;
            UserInfo = userInfo;
        }

        public string Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }

        public static NSNotification FromName(string name, NSObject obj = null, NSDictionary userInfo = null) => new NSNotification(name, obj, userInfo);
    }

    public class NSOperationQueue : NSObject
    {
        public static NSOperationQueue MainQueue { get; } = new NSOperationQueue();

        public void AddOperation(Action action)
        {
            if (this == MainQueue) AppKit.MainLoop.Post(action);
            else System.Threading.Tasks.Task.Run(action);
        }
    }

    public class NSNotificationCenter : NSObject
    {
        private sealed class Observer : NSObject
        {
            public string Name;
            public NSObject Sender;
            public NSOperationQueue Queue;
            public Action<NSNotification> Handler;
        }

        private readonly List<Observer> _observers = new List<Observer>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject = null)
            => AddObserver(aName?.ToString(), fromObject, null, notify);

        public NSObject AddObserver(string name, NSObject obj, NSOperationQueue queue, Action<NSNotification> handler)
        {
            var observer = new Observer { Name = name, Sender = obj, Queue = queue, Handler = handler };
            lock (_observers) _observers.Add(observer);
            return observer;
        }

        public void RemoveObserver(NSObject observer)
        {
            lock (_observers) _observers.Remove(observer as Observer);
        }

        public void PostNotificationName(string name, NSObject obj, NSDictionary userInfo = null)
            => PostNotification(new NSNotification(name, obj, userInfo));

        public void PostNotification(NSNotification notification)
        {
            Observer[] targets;
            lock (_observers)
                targets = _observers.Where(o => (o.Name == null || o.Name == notification.Name)
                                                && (o.Sender == null || ReferenceEquals(o.Sender, notification.Object))).ToArray();
            foreach (var o in targets)
            {
                if (o.Queue != null) o.Queue.AddOperation(() => o.Handler(notification));
                else o.Handler(notification);
            }
        }
    }
}
