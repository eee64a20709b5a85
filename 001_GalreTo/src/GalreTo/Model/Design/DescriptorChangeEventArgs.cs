/*
 * Carries a model descriptor, the component it concerns and an optional value to event handlers.
 * The descriptor and component are fixed at construction, while Value and Handled stay writable by
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Runtime.Utilities;
using System.Drawing.Design;

namespace GalreTo.Model.Design
{
public class DescriptorChangeEventArgs : EventArgs
{
/// <summary>
/// Chains to the full constructor with a null Value.
/// </summary>
public DescriptorChangeEventArgs(ModelDescriptor modelDescriptor, object component) : this(modelDescriptor, component, null)
{
}

public DescriptorChangeEventArgs(ModelDescriptor modelDescriptor, object component, object value)
{
ModelDescriptor = modelDescriptor;
Component = component;
Value = value;
}

public ModelDescriptor ModelDescriptor { get; private set; }

public object Component { get; private set; }

public object Value { get; set; }

public bool Handled { get; set; }
}
}
