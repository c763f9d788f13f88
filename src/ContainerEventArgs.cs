using System;

namespace ConsoleTest;

/// <summary>
/// A class that represents container event arguments.
/// </summary>
/// <typeparam name="TValue">The value type.</typeparam>
public class ContainerEventArgs<TValue> : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerEventArgs{TValue}" /> class.
    /// </summary>
    /// <param name="value">The value.</param>
    public ContainerEventArgs(TValue value) => Value = value;

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public TValue Value { get; set; }
}
