/*
 * Runs a helper process for a test. The constructor starts it in Root with both output streams
 * redirected and keeps its error lines. WaitFor returns the same object once a file or TCP port
 * shows up, so starting and waiting chain in one expression. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

// Starts a stand-in from stubs/ (or another helper program) for a test and ends it afterwards.
sealed class StandIn : IDisposable
{
    /// <summary>
    /// Four directory levels up from the test output directory.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    readonly Process process;
    readonly System.Text.StringBuilder errors = new System.Text.StringBuilder();

    public StandIn(string program, string arguments)
    {
        process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Root });
        // Standard output is read and dropped, so the child never blocks on a full pipe.
        process.OutputDataReceived += (s, e) => { };
        // Error lines are gathered under a lock, since the handler runs on another thread, and end
        // up in the TimeoutException text.
        process.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static StandIn Python(string script, string arguments)
    {
        return new StandIn("/usr/bin/python3", Path.Combine(Root, script) + " " + arguments);
    }

    // Waits until the path exists or the port on 127.0.0.1 takes connections.
    public StandIn WaitFor(string path = null, int port = 0)
    {
        // 100 tries, 100 ms apart, give about ten seconds.
        for (int i = 0; i < 100; i++)
        {
            if (path != null && File.Exists(path))
                return this;
            if (port != 0)
                try { using (new TcpClient("127.0.0.1", port)) return this; } catch (SocketException) { }
            Thread.Sleep(100);
        }
        lock (errors)
            throw new TimeoutException("stand-in did not start: " + process.StartInfo.Arguments + "\n" + errors);
    }

    public bool Exited(int milliseconds)
    {
        return process.WaitForExit(milliseconds);
    }

    public void Dispose()
    {
        // Kill throws InvalidOperationException if the process has already ended, and that is
        // ignored. The wait then gives the process up to two seconds to exit.
        try { process.Kill(); process.WaitForExit(2000); } catch (InvalidOperationException) { }
    }
}
