using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace ConsoleTest;

/// <summary>
/// The program's start: sends each line of standard input through a named pipe and prints what arrives.
/// </summary>
public static class Program
{
    /// <summary>
    /// Runs the program.
    /// </summary>
    /// <param name="args">The arguments: the name of the pipe, <c>ConsoleTest</c> when none is given.</param>
    public static void Main(string[] args)
    {
        var pipeName = args.Length > 0 ? args[0] : "ConsoleTest";
        var output = Console.Out;
        // One decoder serves every message, so a UTF-8 character split across two reads is held
        // until its remaining bytes arrive.
        var decoder = Encoding.UTF8.GetDecoder();
        using var disconnected = new ManualResetEventSlim();
        using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Waiting starts before the client connects, so neither call blocks the other on this
        // single thread.
        var connecting = server.WaitForConnectionAsync();
        client.Connect();
        connecting.Wait();

        var connection = new NamedPipeStreamConnection(server, pipeName);
        connection.MessageReceived += (sender, e) =>
        {
            var chars = new char[decoder.GetCharCount(e.Value, 0, e.Value.Length)];
            decoder.GetChars(e.Value, 0, e.Value.Length, chars, 0);
            output.Write(chars);
        };
        connection.Disconnected += (sender, e) =>
        {
            output.WriteLine("Disconnected");
            disconnected.Set();
        };

        // AutoFlush sends each line as it is written; disposing the writer also closes the client,
        // which ends the connection.
        using (var writer = new StreamWriter(client) { AutoFlush = true })
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                writer.WriteLine(line);
        }

        // Waits for the peer's close to be seen, so everything written has been printed before the
        // program returns.
        disconnected.Wait();
        connection.Disconnect();
    }
}
