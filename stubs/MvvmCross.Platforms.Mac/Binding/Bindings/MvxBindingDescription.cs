// Stand-in for MvvmCross's binding layer: what one fluent binding asked for, and the reading of property paths
// ("A.B", vm => vm.A.B, v => (object)v.Prop).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.Binding.Combiners;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings
{
    internal sealed class MvxBindingDescription
    {
        public object Target { get; set; }
        public string TargetName { get; set; }
        public List<string[]> SourcePaths { get; set; } = new List<string[]>();
        public IMvxValueCombiner Combiner { get; set; }
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public MvxBindingMode Mode { get; set; }
    }

    internal static class MvxPropertyPath
    {
        public static string[] Parse(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? Array.Empty<string>() : path.Split('.', StringSplitOptions.TrimEntries);
        }

        public static string[] Parse(LambdaExpression expression)
        {
            var names = new List<string>();
            var current = expression.Body;
            while (true)
            {
                switch (current)
                {
                    case UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary:
                        current = unary.Operand;
                        continue;
                    case MemberExpression member:
                        names.Insert(0, member.Member.Name);
                        current = member.Expression;
                        continue;
                    case ParameterExpression:
                        return names.ToArray();
                    default:
                        throw new ArgumentException($"A binding path must be a chain of properties: {expression}");
                }
            }
        }
    }

    internal static class MvxBindingLog
    {
        public static void Warning(string message)
        {
            // Always written to standard error here; MvvmCross sends binding warnings through its
            // configured logger instead.
            Console.Error.WriteLine("[binding] " + message);
        }
    }
}
