#if !NET5_0 && !NET6_0 && !NET7_0 && !NET8_0

using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}

#endif
