// Stand-in for MvvmCross's target bindings: the view side of a binding. A named public property of the target is set
// by reflection and, where the target reports changes (a change event such as NSTextField's Changed or a
// "<Property>Changed" event, else INotifyPropertyChanged for that property), read back for the source. A name that is an
// event (NSButton's default "Activated") takes an ICommand: the event executes it, and a control's Enabled follows its
// CanExecute.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using AppKit;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Binding;

namespace MvvmCross.Binding.Bindings
{
    internal abstract class MvxTargetBinding : IDisposable
    {
        public event EventHandler ValueChanged;

        public abstract Type TargetType { get; }

        public abstract bool ReportsChanges { get; }

        public abstract void SetValue(object value);

        public virtual object GetValue() => null;

        public virtual void Dispose()
        {
            ValueChanged = null;
        }

        protected void RaiseValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);

        public static MvxTargetBinding Create(object target, string name)
        {
            var type = target.GetType();
            if (string.IsNullOrEmpty(name))
            {
                name = MvxBindingNameRegistry.Current.DefaultName(type);
                if (name == null)
                {
                    MvxBindingLog.Warning($"{type.Name} has no default binding property; name one with For(...)");
                    return null;
                }
            }

            var property = MvxValueConversion.FindProperty(type, name);
            if (property != null)
            {
                if (property.CanWrite)
                    return new MvxPropertyTargetBinding(target, property);

                MvxBindingLog.Warning($"{type.Name}.{name} has no setter, so it cannot be a binding target");
                return null;
            }

            var targetEvent = MvxValueConversion.FindEvent(type, name);
            if (targetEvent != null)
                return new MvxEventCommandTargetBinding(target, targetEvent);

            MvxBindingLog.Warning($"{type.Name} has no public property or event {name}");
            return null;
        }

        // A handler of any event delegate type that calls action.
        protected static Delegate CreateHandler(Type handlerType, Action action)
        {
            var parameters = handlerType.GetMethod("Invoke")!.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                .ToArray();
            return Expression.Lambda(handlerType, Expression.Invoke(Expression.Constant(action)), parameters).Compile();
        }
    }

    internal sealed class MvxPropertyTargetBinding : MvxTargetBinding
    {
        private readonly object _target;
        private readonly PropertyInfo _property;
        private readonly List<(EventInfo Event, Delegate Handler)> _subscriptions = new List<(EventInfo, Delegate)>();
        private readonly INotifyPropertyChanged _notifying;

        public MvxPropertyTargetBinding(object target, PropertyInfo property)
        {
            _target = target;
            _property = property;

            foreach (var eventName in MvxMacBindingDefaults.ChangeEvents(target.GetType(), property.Name))
            {
                var changeEvent = MvxValueConversion.FindEvent(target.GetType(), eventName);
                if (changeEvent == null)
                    continue;

                var handler = CreateHandler(changeEvent.EventHandlerType!, RaiseValueChanged);
                changeEvent.AddEventHandler(target, handler);
                _subscriptions.Add((changeEvent, handler));
            }

            if (_subscriptions.Count == 0 && target is INotifyPropertyChanged notifying)
            {
                _notifying = notifying;
                _notifying.PropertyChanged += OnTargetPropertyChanged;
            }
        }

        public override Type TargetType => _property.PropertyType;

        // A property seen only through INotifyPropertyChanged binds one way unless the binding asks
        // for two, as MvvmCross's generic property bindings do.
        public override bool ReportsChanges => _subscriptions.Count > 0;

        public override void SetValue(object value)
        {
            _property.SetValue(_target, MvxValueConversion.MakeSafe(value, _property.PropertyType));
        }

        public override object GetValue() => _property.CanRead ? _property.GetValue(_target) : null;

        public override void Dispose()
        {
            foreach (var (changeEvent, handler) in _subscriptions)
                changeEvent.RemoveEventHandler(_target, handler);
            _subscriptions.Clear();
            if (_notifying != null)
                _notifying.PropertyChanged -= OnTargetPropertyChanged;
            base.Dispose();
        }

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _property.Name)
                RaiseValueChanged();
        }
    }

    internal sealed class MvxEventCommandTargetBinding : MvxTargetBinding
    {
        private readonly object _target;
        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventCommandTargetBinding(object target, EventInfo targetEvent)
        {
            _target = target;
            _event = targetEvent;
            _handler = CreateHandler(targetEvent.EventHandlerType!, Execute);
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);

        public override bool ReportsChanges => false;

        public override void SetValue(object value)
        {
            if (value != null && value is not ICommand)
            {
                MvxBindingLog.Warning($"{_target.GetType().Name}.{_event.Name} needs a command, not a {value.GetType().Name}");
                value = null;
            }

            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = (ICommand)value;
            if (_command != null)
                _command.CanExecuteChanged += OnCanExecuteChanged;
            UpdateEnabled();
        }

        public override void Dispose()
        {
            _event.RemoveEventHandler(_target, _handler);
            if (_command != null)
                _command.CanExecuteChanged -= OnCanExecuteChanged;
            _command = null;
            base.Dispose();
        }

        private void Execute()
        {
            var command = _command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            MvxFullBinding.OnMainThread(UpdateEnabled);
        }

        private void UpdateEnabled()
        {
            if (_target is NSControl control)
                control.Enabled = _command != null && _command.CanExecute(null);
        }
    }
}
