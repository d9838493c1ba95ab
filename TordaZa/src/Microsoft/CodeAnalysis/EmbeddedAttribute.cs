using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The attribute is used to mark a type that is included in a compilation to support
    /// <see cref="T:System.Runtime.CompilerServices.NullableAttribute"/>.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
