// Stand-in for the obfuscator's attribute assembly (not served here): the marker
// attribute that the core library puts on types; it has no behaviour of its own.
using System;

namespace SmartAssembly.Attributes
{
    /// <summary>
    /// Marks a type whose names are to be kept as written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
