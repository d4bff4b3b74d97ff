using System;

namespace C1.WPF.Core
{
    internal static class TypeEx
    {
        /// <summary>
        /// Gives T for Nullable&lt;T&gt;, and any other type as it is.
        /// </summary>
        public static Type GetNonNullableType(Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
