// Stand-in for MvvmCross's binding layer: makes a bound value fit the property it is written to (null to a value type's
// default, anything to string, numbers and strings to enums and numeric types, truthiness to bool), and finds
// properties and events by name on the runtime type.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Binding.Bindings
{
    internal static class MvxValueConversion
    {
        public static object MakeSafe(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(string))
                return value.ToString();
            if (target == typeof(bool))
                return IsTrue(value);
            if (target.IsEnum)
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (target == typeof(IntPtr) && value is IConvertible)
                return new IntPtr(Convert.ToInt64(value, CultureInfo.InvariantCulture));

            var cast = FindCast(value.GetType(), target);
            if (cast != null)
                return cast.Invoke(null, new[] { value });
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

            throw new InvalidCastException($"{value.GetType().Name} cannot be given to a {type.Name}");
        }

        public static bool IsTrue(object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool b:
                    return b;
                case string s:
                    return s.Length > 0;
                case IConvertible c when value.GetType().IsPrimitive || value is decimal:
                    return c.ToDouble(CultureInfo.InvariantCulture) != 0;
                default:
                    return true;
            }
        }

        public static PropertyInfo FindProperty(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (property != null)
                    return property;
            }

            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }

        public static EventInfo FindEvent(Type type, string name)
        {
            return type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
        }

        private static MethodInfo FindCast(Type from, Type to)
        {
            return to.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to
                                     && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }
    }
}
