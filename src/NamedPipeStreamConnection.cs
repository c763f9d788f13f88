using System;
using System.IO;
using System.IO.Pipes;

namespace ConsoleTest;

public class NamedPipeStreamConnection : NamedPipeStreamBase
{
    /// <summary>
    /// Each MessageReceived carries at most this many bytes; longer writes may arrive split across
    /// several events.
    /// </summary>
    private const int PacketLength = 4096;

    private readonly object _instanceLock;
    private PipeStream _stream;

    /// <summary>
    /// Occurs when [disconnected].
    /// </summary>
    public event EventHandler Disconnected;

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedPipeStreamConnection"/> class.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeName">Name of the pipe.</param>
    public NamedPipeStreamConnection(PipeStream stream, string pipeName)
        : base(pipeName)
    {
        _instanceLock = new object();
        _stream = stream;

        var buffer = new byte[PacketLength];
        // The buffer is passed as async state so EndRead can reuse it; reading starts during
        // construction.
        _stream.BeginRead(buffer, 0, PacketLength, EndRead, buffer);
    }

    ~NamedPipeStreamConnection() => Dispose(false);

    /// <summary>
    /// Dispose implementation: disconnects this instance when disposing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            Disconnect();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Disconnects this instance.
    /// </summary>
    public override void Disconnect()
    {
        lock (_instanceLock)
        {
            base.Disconnect();
            _stream.Close();
        }
    }

    private void EndRead(IAsyncResult result)
    {
        int length;
        try
        {
            length = _stream.EndRead(result);
        }
        catch (Exception e) when (e is IOException || e is OperationCanceledException || e is ObjectDisposedException)
        {
            // A broken, cancelled or closed pipe counts as a zero-length read, which ends the loop
            // and raises Disconnected.
            length = 0;
        }
        var buffer = (byte[])result.AsyncState;

        if (length > 0)
        {
            // Each message gets its own array because the shared buffer is overwritten by the next
            // read.
            var actual = new byte[length];
            Array.Copy(buffer, 0, actual, 0, length);
            OnMessageReceived(new ContainerEventArgs<byte[]>(actual));
        }

        // Shares the lock with Disconnect, so a new read is never started while the stream is
        // being closed.
        lock (_instanceLock)
        {
            if (length > 0 && _stream.IsConnected)
                _stream.BeginRead(buffer, 0, PacketLength, EndRead, buffer);
            else
                Disconnected.RaiseEvent(this);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is connected.
    /// </summary>
    public bool IsConnected => _stream.IsConnected;
}
