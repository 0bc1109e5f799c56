/*
 * Reflection helpers that turn enum values into display text. GetDescription reads the
 * DescriptionAttribute on the value's field and falls back to the value's name. GetDescriptions
 * applies it to every value of a type.
 */
using MvvmCross.Binding.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
namespace Presentation.Core.Helpers.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum GenericEnum)
        {
            // A value that is not a declared member, such as (Kind)7, has ToString "7", so
            // GetMember returns an empty array and "7" is returned.
            MemberInfo[] memberInfo = GenericEnum.GetType().GetMember(GenericEnum.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Passing false reads attributes from this field only, and only the first match is
                // used.
                object[] _Attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (_Attribs != null && _Attribs.Count() > 0)
                {
                    return ((DescriptionAttribute)_Attribs.ElementAt(0)).Description;
                }
            }
            return GenericEnum.ToString();
        }

        public static List<string> GetDescriptions<T>() where T : Enum
        {
            var list = new List<string>();

            // Enum.GetValues returns values in ascending numeric order, so Kind yields Pooled
            // Computers, Non-Pooled Computers, All Computers.
            foreach (var e in (Enum.GetValues(typeof(T)) as T[]))
            {
                list.Add(e.GetDescription());
            }

            return list;
        }
    }
}
