using System;
using System.IO.Pipes;

namespace ConsoleTest;

public abstract class NamedPipeStreamBase : IDisposable
{
    private readonly string _pipeName;
    private EventHandler<ContainerEventArgs<byte[]>> _messageReceived;
    private readonly object _eventLock = new object();

    /// <summary>
    /// Occurs when [message received].
    /// </summary>
    public event EventHandler<ContainerEventArgs<byte[]>> MessageReceived
    {
        add
        {
            lock(_eventLock)
                _messageReceived += value;
        }
        remove
        {
            lock(_eventLock)
                _messageReceived -= value;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedPipeStreamBase"/> class.
    /// </summary>
    protected NamedPipeStreamBase(string pipeName) => _pipeName = pipeName;

    ~NamedPipeStreamBase() => Dispose(false);

    /// <summary>
    /// Releases this instance.
    /// </summary>
    public void Dispose() => Dispose(true);

    /// <summary>
    /// Disconnects this instance.
    /// </summary>
    public virtual void Disconnect()
    {
        // Clearing subscribers means a read already in flight finds no handler and raises nothing
        // after Disconnect.
        lock (_eventLock)
            _messageReceived = null;
    }

    /// <summary>
    /// Dispose implementation.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Only an explicit Dispose skips finalization; the finalizer passes false.
        if (disposing)
            GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Raises the <see cref="MessageReceived" /> event.
    /// </summary>
    protected virtual void OnMessageReceived(ContainerEventArgs<byte[]> args)
    {
        EventHandler<ContainerEventArgs<byte[]>> handler;
        // The delegate is copied under the lock and invoked outside it, so handlers run without
        // holding _eventLock and can subscribe or unsubscribe without deadlocking.
        lock (_eventLock)
            handler = _messageReceived;

        handler.RaiseEvent(this, args);
    }

    /// <summary>
    /// Gets the name of the pipe.
    /// </summary>
    protected string PipeName => _pipeName;
}
