/*
 * Declares four parameterless marker attributes that hold no data and only annotate code for
 * analysis tools; having no access modifier, they are internal to this assembly. Two accept
 * parameters only, while the other two also accept properties, fields, methods and return values.
 */
#pragma warning disable 1591
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class InvokerParameterNameAttribute : Attribute
    {
        public InvokerParameterNameAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class NoEnumerationAttribute : Attribute
    {
        public NoEnumerationAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    sealed class NotNullAttribute : Attribute
    {
        public NotNullAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    sealed class CanBeNullAttribute : Attribute
    {
        public CanBeNullAttribute() { }
    }
}
#pragma warning restore 1591
