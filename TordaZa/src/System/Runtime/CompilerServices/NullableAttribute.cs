using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that the nullability of a type should be recorded, if nullable reference types is disabled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.GenericParameter | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag byte, stored as a one-element array.
        /// </summary>
        public NullableAttribute(byte b)
        {
            NullableFlags = new byte[] { b };
        }

        /// <summary>
        /// One flag byte per position in the type, kept as given.
        /// </summary>
        public NullableAttribute(byte[] bytes)
        {
            NullableFlags = bytes;
        }
    }
}
