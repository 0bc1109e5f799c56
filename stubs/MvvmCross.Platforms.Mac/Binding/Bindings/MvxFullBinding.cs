// Stand-in for MvvmCross's full binding: joins source path(s) on the data context to a target binding. A source change
// is converted (converter, combiner) and set on the target on the main thread; in two-way (or one-way-to-source) mode a
// change the target reports is converted back and written to the last property of the source path. Values the
// binding itself puts on the target are not echoed back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings
{
    internal sealed class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription _description;
        private readonly MvxTargetBinding _target;
        private readonly MvxBindingMode _mode;
        private List<MvxSourceChain> _sources = new List<MvxSourceChain>();
        private object _dataContext;
        private bool _updatingTarget;

        private MvxFullBinding(MvxBindingDescription description, MvxTargetBinding target)
        {
            _description = description;
            _target = target;
            _mode = description.Combiner != null ? MvxBindingMode.OneWay
                : description.Mode != MvxBindingMode.Default ? description.Mode
                : target.ReportsChanges ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

            if (_mode is MvxBindingMode.TwoWay or MvxBindingMode.OneWayToSource)
                _target.ValueChanged += OnTargetChanged;
        }

        public static MvxFullBinding Create(MvxBindingDescription description, object dataContext)
        {
            if (description.Target == null)
            {
                MvxBindingLog.Warning($"binding to {string.Join(",", description.SourcePaths.Select(p => string.Join(".", p)))} has a null target");
                return null;
            }

            var target = MvxTargetBinding.Create(description.Target, description.TargetName);
            if (target == null)
                return null;

            return new MvxFullBinding(description, target) { DataContext = dataContext };
        }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var source in _sources)
                    source.Dispose();
                _sources = new List<MvxSourceChain>();
                if (value == null)
                    return;

                var observe = _mode is MvxBindingMode.OneWay or MvxBindingMode.TwoWay;
                foreach (var path in _description.SourcePaths)
                {
                    var source = new MvxSourceChain(value, path, observe);
                    if (observe)
                        source.Changed += OnSourceChanged;
                    _sources.Add(source);
                }

                if (_mode == MvxBindingMode.OneWayToSource)
                    UpdateSource();
                else
                    OnMainThread(UpdateTarget);
            }
        }

        public void Dispose()
        {
            foreach (var source in _sources)
                source.Dispose();
            _sources.Clear();
            _target.Dispose();
        }

        // Runs on the main thread: inline when already there or when no dispatcher is registered.
        internal static void OnMainThread(Action action)
        {
            IMvxMainThreadAsyncDispatcher dispatcher = null;
            Mvx.IoCProvider?.TryResolve(out dispatcher);
            if (dispatcher == null || dispatcher.IsOnMainThread)
                action();
            else
                dispatcher.ExecuteOnMainThreadAsync(action);
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            OnMainThread(UpdateTarget);
        }

        private void UpdateTarget()
        {
            if (_sources.Count == 0)
                return;

            _updatingTarget = true;
            try
            {
                var value = SourceValue();
                if (_description.Converter != null && value != MvxBindingConstant.UnsetValue)
                    value = _description.Converter.Convert(value, _target.TargetType, _description.ConverterParameter, CultureInfo.CurrentUICulture);
                _target.SetValue(value == MvxBindingConstant.UnsetValue ? null : value);
            }
            catch (Exception e)
            {
                Report("setting the view", e);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        private object SourceValue()
        {
            if (_description.Combiner == null)
                return _sources[0].TryGetValue(out var single) ? single : MvxBindingConstant.UnsetValue;

            var values = _sources.Select(s => s.TryGetValue(out var v) ? v : MvxBindingConstant.UnsetValue).ToList();
            return _description.Combiner.TryCombine(values, out var combined) ? combined : MvxBindingConstant.UnsetValue;
        }

        private void OnTargetChanged(object sender, EventArgs e)
        {
            if (!_updatingTarget)
                UpdateSource();
        }

        private void UpdateSource()
        {
            if (_sources.Count == 0)
                return;

            try
            {
                var source = _sources[0];
                var value = _target.GetValue();
                if (_description.Converter != null)
                    value = _description.Converter.ConvertBack(value, source.ValueType ?? typeof(object), _description.ConverterParameter, CultureInfo.CurrentUICulture);
                // A view reporting the value the view model already holds (set from code, e.g. in answer
                // to the view model) is not sent back, as an event-based view binding would not be.
                if (value != MvxBindingConstant.UnsetValue && !(source.TryGetValue(out var current) && Equals(current, value)))
                    source.TrySetValue(value);
            }
            catch (Exception e)
            {
                Report("setting the view model", e);
            }
        }

        // As MvvmCross does, a failing binding is logged and the app goes on.
        private void Report(string what, Exception e)
        {
            var paths = string.Join(", ", _sources.Select(s => s.Path));
            MvxBindingLog.Warning($"{what} failed for {_description.Target.GetType().Name}.{_description.TargetName} <- {paths}: {(e as System.Reflection.TargetInvocationException)?.InnerException ?? e}");
        }
    }
}
