/*
 * Serves one fixed line of text to each client that connects to a named pipe, handling one
 * connection at a time, until StopServer cancels the shared token. StartServerAsync creates a
 * fresh server instance for each client and disposes it after writing.
 */
using System.IO.Pipes;

namespace LantaVia.Utils
{
    public class NamedPipeServer
    {
        private readonly string pipeName;
        private readonly CancellationTokenSource cts;

        public NamedPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
            this.cts = new CancellationTokenSource();
        }

        public async Task StartServerAsync(string arguments)
        {
            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    // Up to 10 instances of this pipe name may exist; each iteration disposes its
                    // own instance after answering one client.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 10))
                    {
                        Console.WriteLine("Named Pipe Server started, waiting for connection...");
                        // StopServer's cancellation throws OperationCanceledException here, which
                        // the catch below treats as normal shutdown; any other exception
                        // propagates to the caller.
                        await server.WaitForConnectionAsync(cts.Token);

                        using (var writer = new StreamWriter(server))
                        {
                            writer.AutoFlush = true;
                            await writer.WriteLineAsync(arguments);
                            await server.FlushAsync();  // Ensure all data is sent before closing
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("Server shutting down.");
            }
        }

        public void StopServer()
        {
            cts.Cancel();
        }
    }
}
