using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Syvivik.Tests;

/// <summary>Every test class that drives the site carries [Collection(SiteCollection.Name)] and takes a Site.</summary>
[CollectionDefinition(Name)]
public class SiteCollection : ICollectionFixture<Site>
{
    public const string Name = "site";
}

/// <summary>
/// The example site, started once for the whole run with `bash example/start.sh` on free ports and a fresh state
/// folder (MariaDB data, mails, logs), stopped at the end (SIGTERM to its process group).
/// SYVIVIK_NO_BUILD=1 skips the build; SYVIVIK_KEEP_STATE=1 keeps the state folder afterwards.
/// </summary>
public sealed class Site : IDisposable
{
    public static readonly string Root = FindRoot();
    public string Url { get; }            // http://127.0.0.1:PORT/
    public string StateDir { get; }
    public string MailDir => Path.Combine(StateDir, "mail");
    public int HttpPort { get; }
    public int SmtpPort { get; }
    public int DbPort { get; }
    public string DbName => "syvivik";

    readonly Process _process;
    readonly StringBuilder _log = new();

    public Site()
    {
        // Built once here; start.sh is told below not to build again.
        if (Environment.GetEnvironmentVariable("SYVIVIK_NO_BUILD") != "1")
            Run("dotnet", "build src/Syvivik.Discussions.csproj -nologo -v q", 600);
        // Four ports: HTTP, FastCGI (ports[1]), database and SMTP.
        var ports = FreePorts(4);
        (HttpPort, DbPort, SmtpPort) = (ports[0], ports[2], ports[3]);
        StateDir = Path.Combine(Path.GetTempPath(), "syvivik-tests-" + Guid.NewGuid().ToString("N")[..8]);
        // setsid makes start.sh the leader of a new process group, which lets Stop signal
        // everything it started.
        var psi = new ProcessStartInfo("setsid", "bash example/start.sh")
        {
            WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        psi.Environment["SYVIVIK_HTTP_PORT"] = HttpPort.ToString();
        psi.Environment["SYVIVIK_FCGI_PORT"] = ports[1].ToString();
        psi.Environment["SYVIVIK_DB_PORT"] = DbPort.ToString();
        psi.Environment["SYVIVIK_SMTP_PORT"] = SmtpPort.ToString();
        psi.Environment["SYVIVIK_STATE_DIR"] = StateDir;
        psi.Environment["SYVIVIK_NO_BUILD"] = "1";
        // Continuations run asynchronously, so the waiting thread does not resume on the output
        // reader's thread.
        var url = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        _process = Process.Start(psi)!;
        // Stops the site even when the test host exits without disposing the fixture.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Stop();
        _process.OutputDataReceived += (_, e) =>
        {
            // Null data is the end of output: start.sh ended before it printed its URL.
            // TrySetException does nothing once the URL is set.
            if (e.Data == null) { url.TrySetException(new Exception("start.sh ended:\n" + Log)); return; }
            lock (_log) _log.AppendLine(e.Data);
            var i = e.Data.IndexOf("runs at ", StringComparison.Ordinal);
            if (i >= 0) url.TrySetResult(e.Data[(i + 8)..].Split(' ')[0]);
        };
        _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_log) _log.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        if (!url.Task.Wait(TimeSpan.FromSeconds(400)))
        {
            Stop();
            throw new TimeoutException("the site did not start:\n" + Log);
        }
        Url = url.Task.Result;
    }

    /// <summary>
    /// Locked because the output and error handlers run on other threads.
    /// </summary>
    public string Log { get { lock (_log) return _log.ToString(); } }

    /// <summary>A new browser (own cookies, so its own session) on this site.</summary>
    public Browser NewBrowser() => new(this);

    /// <summary>Runs SQL in the site's database through the mariadb client; returns the rows, tab-separated, trimmed.</summary>
    public string Sql(string sql) =>
        Run("mariadb", $"--no-defaults -uroot --socket={StateDir}/db/mysqld.sock -N -B {DbName}", 60, sql).Trim();

    /// <summary>The mails received so far (each file: X-MailFrom/X-RcptTo lines, then the message), oldest first.</summary>
    public List<string> Mails() =>
        Directory.Exists(MailDir)
            ? Directory.GetFiles(MailDir, "*.eml").Order().Select(File.ReadAllText).ToList()
            : new List<string>();

    /// <summary>Waits for a mail that satisfies the test (e.g. m => m.Contains("X-RcptTo: bob@")).</summary>
    public string WaitForMail(Func<string, bool> match, int seconds = 30)
    {
        // Polls every 200 ms and returns the latest mail that matches.
        for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(200))
            if (Mails().LastOrDefault(match) is string m) return m;
        throw new TimeoutException($"no matching mail in {MailDir}; {Mails().Count} mail(s) there");
    }

    /// <summary>Last lines of a log in the state folder (fastcgi.log, nginx/error.log, db/mysqld.err, smtp.log).</summary>
    public string Tail(string file, int lines = 40)
    {
        var path = Path.Combine(StateDir, file);
        return File.Exists(path) ? string.Join("\n", File.ReadLines(path).TakeLast(lines)) : "(no " + path + ")";
    }

    [DllImport("libc", SetLastError = true)]
    static extern int kill(int pid, int sig);

    bool _stopped;
    void Stop()
    {
        // Runs once only; both Dispose and ProcessExit call it.
        if (_stopped || _process == null) return;
        _stopped = true;
        try
        {
            kill(-_process.Id, 15); // the whole group: start.sh and all it started (setsid made it the leader)
            // SIGKILL to the group when it has not ended after 60 s.
            if (!_process.WaitForExit(60_000)) kill(-_process.Id, 9);
        }
        catch (InvalidOperationException) { }
    }

    public void Dispose()
    {
        Stop();
        if (Environment.GetEnvironmentVariable("SYVIVIK_KEEP_STATE") != "1")
            try { Directory.Delete(StateDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    static string Run(string file, string args, int seconds, string stdin = null)
    {
        var psi = new ProcessStartInfo(file, args)
        {
            WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true,
            RedirectStandardInput = stdin != null, UseShellExecute = false,
        };
        using var p = Process.Start(psi)!;
        // Stderr is read at the same time, so a full error pipe cannot block the child while
        // stdout is read.
        var err = p.StandardError.ReadToEndAsync();
        // Closing stdin gives the client the end of its input.
        if (stdin != null) { p.StandardInput.Write(stdin); p.StandardInput.Close(); }
        var output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(seconds * 1000)) { p.Kill(true); throw new TimeoutException($"{file} {args}"); }
        if (p.ExitCode != 0) throw new Exception($"{file} {args} failed ({p.ExitCode}):\n{output}\n{err.Result}");
        return output;
    }

    static int[] FreePorts(int count)
    {
        // Port 0 lets the system choose. All listeners are open together, so the four ports
        // differ.
        var listeners = Enumerable.Range(0, count).Select(_ => new TcpListener(IPAddress.Loopback, 0)).ToList();
        listeners.ForEach(l => l.Start());
        var ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
        listeners.ForEach(l => l.Stop());
        return ports;
    }

    static string FindRoot()
    {
        // Walks up from the test binaries to the folder that holds example/start.sh.
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "example", "start.sh"))) return d.FullName;
        throw new DirectoryNotFoundException("no example/start.sh above " + AppContext.BaseDirectory);
    }
}
