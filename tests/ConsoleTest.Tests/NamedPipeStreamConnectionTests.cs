using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace ConsoleTest;

/// <summary>
/// Tests of the program and of <see cref="NamedPipeStreamConnection" />, each on a pipe pair of its own.
/// </summary>
public class NamedPipeStreamConnectionTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this event and the counter below start fresh
    /// every time.
    /// </summary>
    private readonly ManualResetEventSlim _disconnected = new ManualResetEventSlim();
    private int _disconnects;

    /// <summary>
    /// The program prints each line of its input in order, then <c>Disconnected</c>.
    /// </summary>
    [Fact]
    public void MainPrintsEachLineThenDisconnected()
    {
        var output = new StringWriter();
        Console.SetIn(new StringReader("hello\nworld\n"));
        Console.SetOut(output);

        // A fresh pipe name keeps this run apart from any other pipe.
        Program.Main(new[] { Guid.NewGuid().ToString("N") });

        Assert.Equal("hello\nworld\nDisconnected\n", output.ToString());
    }

    /// <summary>
    /// What the other end writes arrives whole and in order, a write longer than one read included.
    /// </summary>
    [Fact]
    public void WritesArriveWholeAndInOrder()
    {
        var (connection, client) = Connect();
        // The pattern repeats every 251 bytes, not 256, so a chunk shifted by a power-of-two
        // offset would not match.
        var expected = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
        var received = new List<byte>();
        using var done = new ManualResetEventSlim();
        connection.MessageReceived += (sender, e) =>
        {
            received.AddRange(e.Value);
            // Reads may split or merge writes freely, so only the total count marks completion.
            if (received.Count >= expected.Length)
                done.Set();
        };

        // Five bytes, then 9995, giving one short write and one longer than a single read.
        client.Write(expected, 0, 5);
        client.Write(expected, 5, expected.Length - 5);

        // The timeout turns a lost message into a failure instead of a hang.
        Assert.True(done.Wait(5000));
        Assert.Equal(expected, received);
    }

    /// <summary>
    /// When the other end closes, what it wrote has arrived and <see cref="NamedPipeStreamConnection.Disconnected" /> is raised once.
    /// </summary>
    [Fact]
    public void PeerClosingRaisesDisconnectedOnce()
    {
        var (connection, client) = Connect();
        var received = new StringBuilder();
        connection.MessageReceived += (sender, e) => received.Append(Encoding.UTF8.GetString(e.Value));

        client.Write("hello"u8);
        client.Write("world"u8);
        client.Dispose();

        Assert.True(_disconnected.Wait(5000));
        Assert.Equal("helloworld", received.ToString());
        Assert.Equal(1, _disconnects);
    }

    /// <summary>
    /// <see cref="NamedPipeStreamConnection.Disconnect" />, or disposing, on a live connection closes it and raises <see cref="NamedPipeStreamConnection.Disconnected" /> once.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DisconnectClosesLiveConnection(bool dispose)
    {
        var (connection, client) = Connect();
        using var received = new ManualResetEventSlim();
        connection.MessageReceived += (sender, e) => received.Set();
        client.Write("hello"u8);
        // The first message arriving shows the connection is live before it is closed.
        Assert.True(received.Wait(5000));

        if (dispose)
            connection.Dispose();
        else
            connection.Disconnect();

        Assert.True(_disconnected.Wait(5000));
        Assert.False(connection.IsConnected);
        Assert.Equal(1, _disconnects);
    }

    private (NamedPipeStreamConnection, NamedPipeClientStream) Connect()
    {
        var pipeName = Guid.NewGuid().ToString("N");
        var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        var connecting = server.WaitForConnectionAsync();
        client.Connect();
        connecting.Wait();

        var connection = new NamedPipeStreamConnection(server, pipeName);
        connection.Disconnected += (sender, e) =>
        {
            // Interlocked keeps the count exact if the event is raised from more than one thread.
            Interlocked.Increment(ref _disconnects);
            _disconnected.Set();
        };
        return (connection, client);
    }
}
