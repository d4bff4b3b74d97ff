/*
 * Copies an InputScope, giving null for null and re-creating each InputScopeName from its name
 * value, so the copy shares no name objects with the source.
 */
using System.Windows.Input;

namespace C1.WPF.Core
{
    internal static class KeyboardTypeEx
    {
        public static InputScope Copy(this InputScope scope)
        {
            if (scope == null) return null;

            var newScope = new InputScope();
            foreach (InputScopeName name in scope.Names)
            {
                newScope.Names.Add(new InputScopeName(name.NameValue));
            }

            return newScope;
        }
    }
}
