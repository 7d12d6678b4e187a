using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TorlaTo.Tests
{
    /// <summary>Starts the stand-ins of stubs/ that a test class talks to, and stops them after it.</summary>
    public class StandIns : IDisposable
    {
        readonly List<Process> processes = new List<Process>();

        public StandIns()
        {
            Directory.SetCurrentDirectory(Behind.Work);
        }

        public void Start(string file, string args, Func<bool> ready)
        {
            // The process is recorded before the wait, so Dispose kills it even if it never
            // becomes ready.
            processes.Add(Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }));
            for (int i = 0; i < 100 && !ready(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>The GSM modem on com10 in the working folder; inbox.txt and outbox.txt beside it.</summary>
        public void Modem()
        {
            // Deleting a leftover link first keeps the readiness check from passing before socat
            // has created the new one.
            File.Delete("com10");
            // socat links a pseudo-terminal at com10 to the node modem script, which is given
            // inbox.txt and outbox.txt.
            Start("socat", "PTY,link=com10,raw,echo=0 EXEC:\"node " + Behind.Top + "/stubs/node/modem.js inbox.txt outbox.txt\"", () => File.Exists("com10"));
        }

        public void Node(string script, int port, string args = "")
        {
            Start("node", Behind.Top + "/stubs/node/" + script + " " + port + " " + args, () =>
            {
                try
                {
                    // Ready once a TCP connection to the port succeeds; a refused connection
                    // throws SocketException and polling continues.
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }

        public void Dispose()
        {
            foreach (Process p in processes)
            {
                // Waiting after Kill means each process has ended before disposal returns.
                p.Kill();
                p.WaitForExit();
            }
        }
    }
}
