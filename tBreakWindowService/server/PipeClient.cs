using System;
using System.IO;
using System.IO.Pipes;

namespace tBreakWindowService.server
{
    /// <summary>
    /// Asks the app's PipeServer, on the pipe named after the user, whether it is alive.
    /// </summary>
    public class PipeClient
    {
        private readonly String pipeName;

        public PipeClient(String name)
        {
            pipeName = name;
        }

        public bool runRead()
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.In))
                {
                    pipe.Connect(3000);
                    return new StreamReader(pipe).ReadLine() != null;
                }
            }
            catch (Exception ex)
            {
                tBreakWpfApplication.client.util.FileConsole.WriteLine("ERROR: PipeClient " + ex.Message);
                return false;
            }
        }
    }
}
