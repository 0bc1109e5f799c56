// Stand-in for MvvmCross's binding layer: a source property path (vm.Login.Value) on a data context. Each object along
// the path that implements INotifyPropertyChanged is listened to for its step's property, so a change anywhere along
// the path re-reads the rest of it and reports Changed.
using System;
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.Binding.Bindings
{
    internal sealed class MvxSourceChain : IDisposable
    {
        private readonly string[] _path;
        private readonly object[] _owners;
        private readonly PropertyInfo[] _properties;
        private readonly PropertyChangedEventHandler[] _handlers;
        private readonly bool _observe;

        public MvxSourceChain(object root, string[] path, bool observe)
        {
            _path = path;
            _observe = observe;
            _owners = new object[path.Length];
            _properties = new PropertyInfo[path.Length];
            _handlers = new PropertyChangedEventHandler[path.Length];
            for (var i = 0; i < path.Length; i++)
            {
                var step = i;
                _handlers[i] = (sender, e) => OnPropertyChanged(step, sender, e);
            }

            Root = root;
            if (path.Length > 0)
                Rebuild(0, root);
        }

        public event EventHandler Changed;

        public object Root { get; }

        public string Path => string.Join(".", _path);

        // The type of the last property, once the path reaches it.
        public Type ValueType => _path.Length == 0 ? Root?.GetType() : _properties[^1]?.PropertyType;

        public bool TryGetValue(out object value)
        {
            value = null;
            if (_path.Length == 0)
            {
                value = Root;
                return Root != null;
            }

            var last = _path.Length - 1;
            if (_owners[last] == null || _properties[last] == null)
                return false;

            value = _properties[last].GetValue(_owners[last]);
            return true;
        }

        public bool TrySetValue(object value)
        {
            if (_path.Length == 0)
                return false;

            var last = _path.Length - 1;
            var property = _properties[last];
            if (_owners[last] == null || property == null)
                return false;

            if (!property.CanWrite)
            {
                MvxBindingLog.Warning($"{property.DeclaringType?.Name}.{property.Name} has no setter; the value from the view is dropped");
                return false;
            }

            property.SetValue(_owners[last], MvxValueConversion.MakeSafe(value, property.PropertyType));
            return true;
        }

        public void Dispose()
        {
            Detach(0);
            Changed = null;
        }

        // Re-reads the path from step on, starting at owner.
        private void Rebuild(int step, object owner)
        {
            Detach(step);
            for (var i = step; i < _path.Length && owner != null; i++)
            {
                _owners[i] = owner;
                if (_observe && owner is INotifyPropertyChanged notifying)
                    notifying.PropertyChanged += _handlers[i];

                _properties[i] = MvxValueConversion.FindProperty(owner.GetType(), _path[i]);
                if (_properties[i] == null)
                {
                    MvxBindingLog.Warning($"{owner.GetType().Name} has no property {_path[i]} (path {Path})");
                    return;
                }

                owner = i + 1 < _path.Length ? _properties[i].GetValue(owner) : null;
            }
        }

        private void Detach(int step)
        {
            for (var i = step; i < _path.Length; i++)
            {
                if (_owners[i] is INotifyPropertyChanged notifying)
                    notifying.PropertyChanged -= _handlers[i];
                _owners[i] = null;
                _properties[i] = null;
            }
        }

        private void OnPropertyChanged(int step, object sender, PropertyChangedEventArgs e)
        {
            if (!ReferenceEquals(sender, _owners[step]))
                return;
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _path[step])
                return;

            if (step + 1 < _path.Length)
                Rebuild(step + 1, _properties[step]?.GetValue(sender));
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
