using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies the default nullable context used for all unannotated entities within a certain scope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// Stores the nullable state that applies to every unannotated member in this scope.
        /// </summary>
        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }
}
