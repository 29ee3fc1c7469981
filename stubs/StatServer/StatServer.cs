// Stands in for the game's statistics server (RequestUID.php, UploadRun.php, Leaderboard.php); a game's server is not rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Minimal HTTP/1.1 server on 127.0.0.1 that answers what StatisticManager parses. Requests may come
/// through a proxy setting (absolute-form target) or directly (origin-form); only the path's file name
/// is matched. Every answer closes the connection.
/// </summary>
public class StatServer
{
    private readonly TcpListener m_Listener;
    private readonly List<Dictionary<string, string>> m_Runs = new List<Dictionary<string, string>>();
    private readonly List<string> m_Requests = new List<string>();
    private readonly object m_Lock = new object();
    private int m_NextUserID = 1;

    /// <summary>Receives one line per request when set (the program prints them).</summary>
    public Action<string> Log { get; set; }

    public StatServer(int port = 8080)
    {
        m_Listener = new TcpListener(IPAddress.Loopback, port);
    }

    public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

    /// <summary>Every posted run, in upload order, with all posted fields.</summary>
    public IReadOnlyList<IReadOnlyDictionary<string, string>> Runs
    {
        get { lock (m_Lock) { return m_Runs.Select(r => (IReadOnlyDictionary<string, string>)new Dictionary<string, string>(r)).ToList(); } }
    }

    /// <summary>"METHOD FileName" of every request, in arrival order.</summary>
    public IReadOnlyList<string> Requests
    {
        get { lock (m_Lock) { return m_Requests.ToList(); } }
    }

    public void Start()
    {
        m_Listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Stop()
    {
        m_Listener.Stop();
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await m_Listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // Stopped.
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            stream.ReadTimeout = 10000;
            int status = 200;
            string answer;
            try
            {
                answer = Handle(stream, ref status);
            }
            catch (Exception e)
            {
                status = 400;
                answer = "Bad request: " + e.Message;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Bad Request")
                + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            try
            {
                stream.Write(Encoding.ASCII.GetBytes(head));
                stream.Write(body);
            }
            catch (IOException)
            {
            }
        }
    }

    private string Handle(NetworkStream stream, ref int status)
    {
        string[] lines = ReadHead(stream).Split("\r\n");
        string[] requestLine = lines[0].Split(' ');
        if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/1."))
        {
            throw new InvalidDataException("request line");
        }
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string line in lines.Skip(1).Where(l => l.Contains(':')))
        {
            headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
        }
        if (headers.TryGetValue("Expect", out string expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
        {
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
        }
        byte[] body = ReadBody(stream, headers);

        // Absolute-form (through a proxy) or origin-form; only the file name of the path counts.
        string target = requestLine[1];
        Uri uri = new Uri(target.StartsWith("/") ? "http://localhost" + target : target);
        string file = uri.AbsolutePath.Substring(uri.AbsolutePath.LastIndexOf('/') + 1);
        lock (m_Lock)
        {
            m_Requests.Add(requestLine[0] + " " + file);
        }
        Log?.Invoke(requestLine[0] + " " + target);

        switch (file.ToLowerInvariant())
        {
            case "requestuid.php":
                lock (m_Lock)
                {
                    return "UID:" + m_NextUserID++;
                }
            case "uploadrun.php":
                return UploadRun(ParseForm(body, headers.GetValueOrDefault("Content-Type", "")));
            case "leaderboard.php":
                Dictionary<string, string> query = ParseUrlEncoded(uri.Query.TrimStart('?'));
                return Leaderboard(int.Parse(query["startRank"], CultureInfo.InvariantCulture), int.Parse(query["endRank"], CultureInfo.InvariantCulture));
            default:
                status = 404;
                return "Not found: " + file;
        }
    }

    private string UploadRun(Dictionary<string, string> run)
    {
        if (run.Count == 0)
        {
            throw new InvalidDataException("no form fields");
        }
        lock (m_Lock)
        {
            m_Runs.Add(run);
            Log?.Invoke("run " + m_Runs.Count + ": " + string.Join(" ", run.Select(kv => kv.Key + "=" + kv.Value)));
            return "OK";
        }
    }

    /// <summary>
    /// Ranks the completed arcade-mode runs (is_speedrun=1, is_completed=1) by time_total, then
    /// deaths_total, then upload order. startRank/endRank are zero-based and inclusive as MenuHandler
    /// sends them (0..4 is the first page, shown as ranks 1 to 5).
    /// </summary>
    private string Leaderboard(int startRank, int endRank)
    {
        List<(TimeSpan time, int deaths, string user, string timeText)> ranked;
        lock (m_Lock)
        {
            ranked = m_Runs
                .Where(r => r.GetValueOrDefault("is_speedrun") == "1" && r.GetValueOrDefault("is_completed") == "1")
                .Select(r => (ok: TryParseTime(r.GetValueOrDefault("time_total"), out TimeSpan t)
                        & int.TryParse(r.GetValueOrDefault("deaths_total"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int d),
                    time: t, deaths: d, user: r.GetValueOrDefault("user_name", ""), timeText: r.GetValueOrDefault("time_total", "")))
                .Where(x => x.ok)
                .Select(x => (x.time, x.deaths, x.user, x.timeText))
                .OrderBy(x => x.time).ThenBy(x => x.deaths) // OrderBy is stable: equal runs keep upload order.
                .ToList();
        }
        var answer = new StringBuilder();
        for (int i = Math.Max(startRank, 0); i <= endRank && i < ranked.Count; i++)
        {
            answer.Append(i + 1).Append(',').Append(Field(ranked[i].user)).Append(',').Append(ranked[i].deaths)
                .Append(',').Append(Field(ranked[i].timeText)).Append(';');
        }
        return answer.ToString();
    }

    /// <summary>A time as the game sends it, hours:mm:ss with the hours counted in full (25:00:00 too).</summary>
    private static bool TryParseTime(string text, out TimeSpan time)
    {
        string[] parts = (text ?? "").Split(':');
        time = TimeSpan.Zero;
        if (parts.Length != 3 || !uint.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out uint hours)
            || !TimeSpan.TryParseExact(parts[1] + ":" + parts[2], @"mm\:ss", CultureInfo.InvariantCulture, out TimeSpan minutesAndSeconds))
        {
            return false;
        }
        time = TimeSpan.FromHours(hours) + minutesAndSeconds;
        return true;
    }

    /// <summary>The game splits rows on ';' and fields on ','; keep those out of a field.</summary>
    private static string Field(string value)
    {
        return value.Replace(',', ' ').Replace(';', ' ').Replace("\r", "").Replace("\n", "");
    }

    private static string ReadHead(NetworkStream stream)
    {
        var head = new List<byte>();
        while (head.Count < 4 || head[^4] != '\r' || head[^3] != '\n' || head[^2] != '\r' || head[^1] != '\n')
        {
            int b = stream.ReadByte();
            if (b < 0 || head.Count > 65536)
            {
                throw new InvalidDataException("incomplete head");
            }
            head.Add((byte)b);
        }
        return Encoding.UTF8.GetString(head.ToArray(), 0, head.Count - 4);
    }

    private static byte[] ReadBody(NetworkStream stream, Dictionary<string, string> headers)
    {
        var body = new MemoryStream();
        if (headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked", StringComparison.OrdinalIgnoreCase))
        {
            int size;
            while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
            {
                body.Write(ReadBytes(stream, size));
                ReadLine(stream);
            }
            while (ReadLine(stream) != "")
            {
            }
        }
        else if (headers.TryGetValue("Content-Length", out string length))
        {
            body.Write(ReadBytes(stream, int.Parse(length, CultureInfo.InvariantCulture)));
        }
        return body.ToArray();
    }

    private static byte[] ReadBytes(NetworkStream stream, int count)
    {
        byte[] buffer = new byte[count];
        stream.ReadExactly(buffer);
        return buffer;
    }

    private static string ReadLine(NetworkStream stream)
    {
        var line = new StringBuilder();
        for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
        {
            if (b < 0)
            {
                throw new InvalidDataException("incomplete chunk");
            }
            line.Append((char)b);
        }
        return line.ToString().TrimEnd('\r');
    }

    private static Dictionary<string, string> ParseForm(byte[] body, string contentType)
    {
        string text = Encoding.UTF8.GetString(body);
        if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
        {
            return ParseUrlEncoded(text);
        }
        string boundary = contentType.Split(';').Select(p => p.Trim())
            .First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring(9).Trim('"');
        var fields = new Dictionary<string, string>();
        foreach (string part in text.Split("--" + boundary).Skip(1))
        {
            int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (split < 0)
            {
                continue; // The closing "--" after the last boundary.
            }
            string disposition = part.Substring(0, split).Split("\r\n")
                .FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) ?? "";
            string name = disposition.Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("name=", StringComparison.OrdinalIgnoreCase))?.Substring(5).Trim('"');
            string value = part.Substring(split + 4);
            if (name != null)
            {
                fields[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
        }
        return fields;
    }

    private static Dictionary<string, string> ParseUrlEncoded(string text)
    {
        return text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
            .GroupBy(p => Unescape(p[0])).ToDictionary(g => g.Key, g => Unescape(g.Last().Length > 1 ? g.Last()[1] : ""));
    }

    private static string Unescape(string value)
    {
        return Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}
