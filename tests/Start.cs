using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// Runs the start program as a user would: typed gestures in, the printed screens out.
static class Start
{
    public static readonly string root = findRoot(AppContext.BaseDirectory);

    public static string freshStorage() { return Directory.CreateTempSubdirectory("currencynow").FullName; }

    // The screens printed: the first after the start, then one per gesture. Port 1 has no feed server.
    public static string[] run(string storage, string gestures, int feedPort = 1)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        info.Environment["ISOSTORE_DIR"] = storage;
        info.Environment["http_proxy"] = "http://127.0.0.1:" + feedPort;
        using Process p = Process.Start(info);
        p.StandardInput.Write(gestures);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output.Split("== ", StringSplitOptions.RemoveEmptyEntries);
    }

    // The rates feed stand-in on a free port, serving the given file.
    public static Process feedServer(string feedFile, out int port)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Process server = Process.Start("python3", new[] { Path.Combine(root, "stubs", "feed_server.py"), port.ToString(), feedFile });
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Dispose();
                return server;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        throw new TimeoutException("feed server did not start");
    }

    private static string findRoot(string dir)
    {
        return File.Exists(Path.Combine(dir, "CurrencyNow.slnx")) ? dir : findRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }
}
