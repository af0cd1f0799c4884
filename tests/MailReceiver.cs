/*
 * Starts a Python SMTP receiver script as a child process on a loopback port, waits for it to
 * print "ready", then saves settings that send the program's mail to it. Received mail is read
 * back as text files from a private temporary folder, which WaitFor polls until a message matches.
 * Dispose kills the process and deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Poller;

namespace Tests
{
    /// <summary>
    /// Runs smtp_receiver.py on a free loopback port and points the saved settings at it.
    /// </summary>
    public sealed class MailReceiver : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process process;

        public MailReceiver(Settings settings)
        {
            Directory.CreateDirectory(folder);
            // Binding to port 0 lets the OS pick an unused port; the listener is stopped right
            // away so the script can bind that same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_receiver.py");
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" " + port + " \"" + folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the script writes its first line, so the constructor does not
            // return before the receiver is listening.
            if (process.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException("SMTP receiver did not start");
            settings.EmailServer = "127.0.0.1";
            settings.EmailPort = port;
            settings.EmailFrom = "monitor@test.example";
            settings.EmailRecipient = "admin@test.example";
            Utilities.SaveSettings(settings);
        }

        /// <summary>Messages received so far, each "login\nsubject\nbody"</summary>
        public string[] Messages
        {
            // Sorting by path length before path keeps numbered names in numeric order, e.g. 9.txt
            // before 10.txt.
            get { return Directory.GetFiles(folder, "*.txt").OrderBy(f => f.Length).ThenBy(f => f).Select(File.ReadAllText).ToArray(); }
        }

        /// <summary>Waits up to 30 seconds for a message containing the text</summary>
        public string WaitFor(string text)
        {
            // 300 tries with 100 ms sleeps give the 30-second limit.
            for (int i = 0; i < 300; i++)
            {
                string found = Messages.FirstOrDefault(m => m.Contains(text));
                if (found != null)
                    return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException("No mail containing: " + text);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
