using System;

namespace ConsoleTest;

/// <summary>
/// Provides extension methods.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Raises an event in a thread-safe manner.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="EventHandler{TEventArgs}" /> arguments.</typeparam>
    /// <param name="handler">The handler.</param>
    /// <param name="sender">The sender.</param>
    /// <param name="arguments">The arguments.</param>
    public static void RaiseEvent<T>(
        this EventHandler<T> handler,
        object sender,
        T arguments)
            where T : EventArgs
    {
        // The handler arrives as a parameter copy, so an unsubscribe elsewhere cannot null it
        // between the check and the call; with no subscribers nothing runs.
        handler?.Invoke(sender, arguments);
    }

    /// <summary>
    /// Raises an event in a thread-safe manner.
    /// </summary>
    /// <param name="handler">The handler.</param>
    /// <param name="sender">The sender.</param>
    public static void RaiseEvent(
        this EventHandler handler,
        object sender)
    {
        // Same null-tolerant raise for plain events, passing EventArgs.Empty.
        handler?.Invoke(sender, EventArgs.Empty);
    }
}
