// Small working replacement for StrangeIoC: the [Inject] marker on properties.
using System;

/// <summary>Marks a public property that the injection binder fills.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class InjectAttribute : Attribute
{
}
