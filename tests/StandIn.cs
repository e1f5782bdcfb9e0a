using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

// Starts the stand-in application server under mono on a free loopback port, and kills it at the end.
public sealed class StandIn : IDisposable
{
    public readonly string Port = FreePort();
    readonly List<string> lines = new List<string>();
    Process process;

    public StandIn() => Start();

    public static string FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    public void Start()
    {
        lock (lines) lines.Clear();
        string exe = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "StandIn").Value;
        process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port) { RedirectStandardOutput = true });
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        WaitFor("listening");
    }

    public void Restart()
    {
        Dispose();
        Start();
    }

    public void WaitFor(string text)
    {
        for (int i = 0; i < 200 && !Printed(text); i++) Thread.Sleep(50);
        Assert.True(Printed(text), "the stand-in did not print: " + text);
    }

    bool Printed(string text)
    {
        lock (lines) return lines.Any(l => l.Contains(text));
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
