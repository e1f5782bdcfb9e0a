/*
 * The constructor makes the certificate, trusts it and starts the server. Tests then read the
 * server's printed lines through WaitFor, and Dispose stops the server, removes the trust and
 * deletes the temporary file. Output arrives on another thread, so every access to the gathered
 * lines is under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

// Starts the stand-in application server under mono on a free loopback port, with a certificate for localhost
// that is trusted while the tests run, and kills it at the end.
public sealed class StandIn : IDisposable
{
    /// <summary>
    /// The port is chosen once, so Restart brings the server back on the same port and existing
    /// clients can reconnect.
    /// </summary>
    public readonly string Port = FreePort();
    readonly List<string> lines = new List<string>();
    readonly string pfx = Path.GetTempFileName();
    readonly X509Certificate2 trusted;
    Process process;

    public StandIn()
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pkcs12));
        // Only the public part is kept, and this same object is both added to the store and
        // removed from it in Dispose.
        trusted = X509CertificateLoader.LoadCertificate(certificate.RawData);
        using X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        root.Open(OpenFlags.ReadWrite);
        root.Add(trusted);
        Start();
    }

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
        // Clearing the list means that after Restart, WaitFor matches only the new process's
        // output.
        lock (lines) lines.Clear();
        // The server's path comes from the assembly metadata entry keyed StandIn. Single throws
        // unless exactly one such entry exists.
        string exe = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "StandIn").Value;
        process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + pfx) { RedirectStandardOutput = true });
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        // Start returns only after the server prints its listening line, that is, once its ports
        // are open.
        WaitFor("listening");
    }

    public void Restart()
    {
        Stop();
        Start();
    }

    public void WaitFor(string text)
    {
        // Polls up to 200 times at 50 ms, about ten seconds, and then fails the test with the
        // missing text.
        for (int i = 0; i < 200 && !Printed(text); i++) Thread.Sleep(50);
        Assert.True(Printed(text), "the stand-in did not print: " + text);
    }

    bool Printed(string text)
    {
        lock (lines) return lines.Any(l => l.Contains(text));
    }

    void Stop()
    {
        process.Kill();
        process.WaitForExit();
    }

    public void Dispose()
    {
        Stop();
        using X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        root.Open(OpenFlags.ReadWrite);
        root.Remove(trusted);
        File.Delete(pfx);
    }
}
