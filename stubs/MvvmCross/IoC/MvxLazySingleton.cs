// Stand-in for MvvmCross's lazy singleton creator: builds one instance on first use and keeps it.
using System;

namespace MvvmCross.IoC
{
    internal sealed class MvxLazySingleton
    {
        private readonly object _lock = new object();
        private readonly Func<object> _create;
        private object _instance;
        private bool _created;

        public MvxLazySingleton(Func<object> create)
        {
            _create = create;
        }

        // A constructor that throws leaves the singleton unbuilt, so the next call tries again.
        public object Instance
        {
            get
            {
                lock (_lock)
                {
                    if (!_created)
                    {
                        _instance = _create();
                        _created = true;
                    }

                    return _instance;
                }
            }
        }
    }
}
