/*
 * Runs Program.Main end to end on a config.xml written into a fresh temp folder, capturing the
 * console, and checks what each output received: log-file lines, UDP syslog datagrams, an SMTP
 * conversation and event log lines. Each test uses its own database file in that folder, so every
 * test starts with no stored hashes, and Dispose removes the folder and database afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using _evvivel;
using Xunit;

// Every job through Program.Main, each test in a temp folder of its own with its own database file.
public class JobsTests : IDisposable {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own unique folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("checker").FullName;
    string logfile => "<output type=\"logfile\" filename=\"" + path("check.log") + "\"/>";

    public void Dispose() { Directory.Delete(dir, true); }

    string path(string name) { return Path.Combine(dir, name); }

    void write(string name, string text) {
        Directory.CreateDirectory(Path.GetDirectoryName(path(name)));
        File.WriteAllText(path(name), text);
    }

    // A configured folder; the configuration needs one exclude element for its relations.
    string folder(string name, string recursive = "true", params string[] excluded) {
        // The none path is never written, so this entry excludes nothing.
        string xml = "<directory location=\"" + path(name) + "\" recursive=\"" + recursive + "\"><excluded><exclude path=\"" + path("none") + "\"/>";
        foreach (string entry in excluded) xml += "<exclude path=\"" + path(entry) + "\"/>";
        return xml + "</excluded></directory>";
    }

    // Runs the program on these outputs and folders and returns what it printed.
    string run(string outputs, string folders, params string[] job) {
        // The data file sits in the test folder, so the first run in each test has to create the
        // database.
        File.WriteAllText(path("config.xml"), "<config><outputs>" + outputs + "</outputs><database datasource=\"local\" datafile=\"" + path("hashes.mdf")
            + "\" security=\"Integrated Security=True\"/><directories>" + folders + "</directories></config>");
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        // Extra job arguments follow the config path, so "clean" gives the arguments config.xml
        // and clean; the console is restored even when Main throws.
        try { Program.Main(new[] { path("config.xml") }.Concat(job).ToArray()); } finally { Console.SetOut(console); }
        return printed.ToString();
    }

    // A check with the log-file output; returns the log's lines, sorted.
    string[] check(string folders) {
        run(logfile, folders);
        // Sorting keeps the assertions independent of file enumeration order and of removals
        // coming after the scan.
        return File.ReadAllLines(path("check.log")).OrderBy(line => line).ToArray();
    }

    [Fact]
    public void CreateMakesTheDatabaseOnceAndKeepsItsRows() {
        write("data/a.txt", "a");
        string first = run(logfile, folder("data"));
        Assert.Contains("Database created", first);
        Assert.Contains("Table created", first);
        string second = run(logfile, folder("data"));
        Assert.DoesNotContain("created", second);
        // The log holds only the second run's line, so the file is rewritten on each run rather
        // than appended to.
        Assert.Equal(new[] { "No changes" }, File.ReadAllLines(path("check.log")));
    }

    [Fact]
    public void CleanEmptiesTheStoredHashes() {
        write("data/a.txt", "a");
        check(folder("data"));
        // After clean the next check finds no stored hash for a.txt and reports it as added again.
        run(logfile, folder("data"), "clean");
        Assert.Equal(new[] { path("data/a.txt") + " added" }, check(folder("data")));
    }

    [Fact]
    public void CheckReportsAddedChangedAndRemovedFiles() {
        write("data/a.txt", "a");
        write("data/b.txt", "b");
        write("data/sub/c.txt", "c");
        Assert.Equal(new[] { path("data/a.txt") + " added", path("data/b.txt") + " added", path("data/sub/c.txt") + " added" }, check(folder("data")));
        write("data/a.txt", "changed");
        File.Delete(path("data/sub/c.txt"));
        write("data/sub/d.txt", "d");
        // The removal of c.txt is found only because its stored row was not met during the scan.
        Assert.Equal(new[] { path("data/a.txt") + " changed", path("data/sub/c.txt") + " removed", path("data/sub/d.txt") + " added" }, check(folder("data")));
        Assert.Equal(new[] { "No changes" }, check(folder("data")));
    }

    [Fact]
    public void MissingFolderIsReportedAndTheOthersStillChecked() {
        write("data/a.txt", "a");
        // The missing folder comes first in the configuration, yet data is still checked.
        Assert.Equal(new[] { path("data/a.txt") + " added", path("gone") + " directory not found" }, check(folder("gone") + folder("data")));
    }

    [Fact]
    public void SubfoldersOfANonRecursiveFolderAndExcludedPathsAreLeftOut() {
        write("flat/a.txt", "a");
        write("flat/sub/b.txt", "b");
        write("deep/c.txt", "c");
        write("deep/skip.txt", "skip");
        write("deep/skipped/d.txt", "d");
        // b.txt is skipped as flat is not recursive, skip.txt as an excluded file and d.txt as
        // lying in an excluded folder.
        Assert.Equal(new[] { path("deep/c.txt") + " added", path("flat/a.txt") + " added" },
            check(folder("flat", "false") + folder("deep", "true", "deep/skip.txt", "deep/skipped")));
    }

    [Fact]
    public void SyslogGetsOneDatagramPerReport() {
        using UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // A five-second timeout makes Receive throw rather than hang when nothing arrives.
        server.Client.ReceiveTimeout = 5000;
        // Port 0 lets the system pick a free port, which is read back for the configuration.
        string output = "<output type=\"syslog\" host=\"localhost\" port=\"" + ((IPEndPoint)server.Client.LocalEndPoint).Port + "\"/>";
        IPEndPoint from = null;
        write("data/a.txt", "a");
        run(output, folder("data"));
        // Syslog priority is facility times eight plus severity: 46 is 5·8+6, informational, and
        // 44 below is 5·8+4, warning.
        Assert.Equal("<46>" + path("data/a.txt") + " added", Encoding.ASCII.GetString(server.Receive(ref from)));
        write("data/a.txt", "changed");
        run(output, folder("data"));
        Assert.Equal("<44>" + path("data/a.txt") + " changed", Encoding.ASCII.GetString(server.Receive(ref from)));
        // Nothing else is queued, so each run sent one datagram per report.
        Assert.Equal(0, server.Available);
        // A syslog host of the other address family than the local host name's first address.
        using UdpClient server6 = new UdpClient(new IPEndPoint(IPAddress.IPv6Loopback, 0));
        server6.Client.ReceiveTimeout = 5000;
        write("data/b.txt", "b");
        run("<output type=\"syslog\" host=\"::1\" port=\"" + ((IPEndPoint)server6.Client.LocalEndPoint).Port + "\"/>", folder("data"));
        Assert.Equal("<46>" + path("data/b.txt") + " added", Encoding.ASCII.GetString(server6.Receive(ref from)));
    }

    [Fact]
    public void EmailListsTheReportsToTheConfiguredAddress() {
        // The mail is expected on the standard SMTP port 25, since the configuration names no
        // port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
        listener.Start();
        Task<string> received = Task.Run(() => {
            using TcpClient client = listener.AcceptTcpClient();
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            StringBuilder text = new StringBuilder();
            bool data = false;
            writer.WriteLine("220 localhost");
            // Answers 250 to each command and 354 to DATA; the message body gets no replies and
            // ends at a lone dot line.
            for (string line = reader.ReadLine(); line != null && !(data && line == "."); line = reader.ReadLine()) {
                text.AppendLine(line);
                if (line == "DATA") writer.WriteLine("354 go on");
                else if (!data) writer.WriteLine("250 OK");
                data = data || line == "DATA";
            }
            // Acknowledges the finished message.
            writer.WriteLine("250 OK");
            return text.ToString();
        });
        write("data/a.txt", "a");
        // The gone folder is never created, so the mail also carries a directory-not-found report.
        run("<output type=\"email\" to=\"admin@localhost\" server=\"127.0.0.1\"/>", folder("data") + folder("gone"));
        listener.Stop();
        // The body comes quoted-printable: soft line breaks and line ends encoded.
        string mail = received.Result.Replace("=\n", "").Replace("=0A", "\n");
        Assert.Contains("MAIL FROM:<FileIntegrityChecker@localhost>", mail);
        Assert.Contains("RCPT TO:<admin@localhost>", mail);
        // Both reports arrive in one message, in the order the folders are configured.
        Assert.Contains(path("data/a.txt") + " added\n" + path("gone") + " directory not found", mail);
    }

    [Fact]
    public void EventLogHoldsTheReportsWithTheirTypes() {
        write("data/a.txt", "a");
        write("data/b.txt", "b");
        run("<output type=\"eventlog\"/>", folder("data") + folder("gone"));
        write("data/a.txt", "changed");
        File.Delete(path("data/b.txt"));
        run("<output type=\"eventlog\"/>", folder("data"));
        // The event log file lies in the shared temp folder, so lines are filtered to this test's
        // folder and the leading timestamp is cut at the first tab.
        string[] entries = File.ReadAllLines(Path.Combine(Path.GetTempPath(), "eventlog", "Application.log"))
            .Where(line => line.Contains(dir)).Select(line => line.Substring(line.IndexOf('\t') + 1)).OrderBy(line => line).ToArray();
        // Added maps to Information, changed and removed to Warning, and a missing folder to
        // Error; the unregistered source writes to Application.
        Assert.Equal(new[] {
            "Error\tFileIntegrityChecker\t" + path("gone") + " directory not found",
            "Information\tFileIntegrityChecker\t" + path("data/a.txt") + " added",
            "Information\tFileIntegrityChecker\t" + path("data/b.txt") + " added",
            "Warning\tFileIntegrityChecker\t" + path("data/a.txt") + " changed",
            "Warning\tFileIntegrityChecker\t" + path("data/b.txt") + " removed" }, entries);
    }

    [Fact]
    public void ConfigurationMistakes() {
        write("data/a.txt", "a");
        // The unknown printer output is passed over while the log file is still written.
        run("<output type=\"printer\"/>" + logfile, folder("data"));
        Assert.Equal(new[] { path("data/a.txt") + " added" }, File.ReadAllLines(path("check.log")));
        // A port that is not a number surfaces from Main as a FormatException.
        Assert.Throws<FormatException>(() => run("<output type=\"syslog\" host=\"localhost\" port=\"five\"/>", folder("data")));
        // Only a boolean value is accepted for recursive, so yes raises a FormatException.
        Assert.Throws<FormatException>(() => run(logfile, folder("data", "yes")));
    }
}
