// Stands in for the game's statistics server (RequestUID.php, UploadRun.php, Leaderboard.php); a game's server is not rebuilt.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

internal static class Program
{
    /// <summary>
    /// StatServer [port]: port defaults to 8080, 0 picks a free one. Runs until standard input closes
    /// or SIGTERM/SIGINT arrives; a standard input that is /dev/null (a background job) is not waited on.
    /// </summary>
    private static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        var server = new StatServer(port) { Log = line => Console.WriteLine(line) };
        try
        {
            server.Start();
        }
        catch (System.Net.Sockets.SocketException e)
        {
            Console.Error.WriteLine("StatServer cannot listen on 127.0.0.1:" + port + ": " + e.Message);
            return 1;
        }
        Console.WriteLine("StatServer listening on 127.0.0.1:" + server.Port);
        Console.Out.Flush();

        var done = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; done.Set(); });
        if (new FileInfo("/proc/self/fd/0").LinkTarget != "/dev/null")
        {
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                done.Set();
            }) { IsBackground = true }.Start();
        }
        done.Wait();
        server.Stop();
        return 0;
    }
}
