/*
 * Runs one background thread that opens a pipe instance, waits for a single client, writes one
 * line and disposes the instance, repeating while the started flag holds. Because it is a
 * background thread, it never keeps the app's process alive.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using tBreakWpfApplication.client.util;

namespace tBreakWpfApplication.client
{
    /// <summary>
    /// Answers every connection on the pipe named after the user, while started, so that the
    /// service's PipeClient can see that this app is alive.
    /// </summary>
    public class PipeServer
    {
        private readonly String pipeName;
        private Thread serverThread;
        private volatile bool started;

        public PipeServer(String name)
        {
            pipeName = name;
        }

        public void start()
        {
            started = true;
            serverThread = new Thread(serve);
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        public void stop()
        {
            started = false;
            if (serverThread != null)
            {
                // Abort is needed as well as the flag, because the thread may be blocked in
                // WaitForConnection and only checks the flag between connections.
                serverThread.Abort();
                serverThread = null;
            }
        }

        private void serve()
        {
            while (started)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.Out))
                    {
                        pipe.WaitForConnection();
                        StreamWriter writer = new StreamWriter(pipe);
                        // The line is 'ALIVE ' followed by this process's id, for example 'ALIVE
                        // 4242'.
                        writer.WriteLine("ALIVE " + System.Diagnostics.Process.GetCurrentProcess().Id);
                        writer.Flush();
                        // Waiting for the drain keeps the instance open until the client has read
                        // the line.
                        pipe.WaitForPipeDrain();
                    }
                }
                catch (Exception ex)
                {
                    FileConsole.WriteLine("ERROR: PipeServer " + ex.Message);
                }
            }
        }
    }
}
