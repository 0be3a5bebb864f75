using System;
using System.IO;
using System.Linq;
using _evvivel;
using Xunit;

// Every job through Program.Main, each test in a temp folder of its own with its own database file.
public class JobsTests : IDisposable {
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
        string xml = "<directory location=\"" + path(name) + "\" recursive=\"" + recursive + "\"><excluded><exclude path=\"" + path("none") + "\"/>";
        foreach (string entry in excluded) xml += "<exclude path=\"" + path(entry) + "\"/>";
        return xml + "</excluded></directory>";
    }

    // Runs the program on these outputs and folders and returns what it printed.
    string run(string outputs, string folders, params string[] job) {
        File.WriteAllText(path("config.xml"), "<config><outputs>" + outputs + "</outputs><database datasource=\"local\" datafile=\"" + path("hashes.mdf")
            + "\" security=\"Integrated Security=True\"/><directories>" + folders + "</directories></config>");
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try { Program.Main(new[] { path("config.xml") }.Concat(job).ToArray()); } finally { Console.SetOut(console); }
        return printed.ToString();
    }

    // A check with the log-file output; returns the log's lines, sorted.
    string[] check(string folders) {
        run(logfile, folders);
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
        Assert.Equal(new[] { "No changes" }, File.ReadAllLines(path("check.log")));
    }

    [Fact]
    public void CleanEmptiesTheStoredHashes() {
        write("data/a.txt", "a");
        check(folder("data"));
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
        Assert.Equal(new[] { path("data/a.txt") + " changed", path("data/sub/c.txt") + " removed", path("data/sub/d.txt") + " added" }, check(folder("data")));
        Assert.Equal(new[] { "No changes" }, check(folder("data")));
    }

    [Fact]
    public void MissingFolderIsReportedAndTheOthersStillChecked() {
        write("data/a.txt", "a");
        Assert.Equal(new[] { path("data/a.txt") + " added", path("gone") + " directory not found" }, check(folder("gone") + folder("data")));
    }

    [Fact]
    public void SubfoldersOfANonRecursiveFolderAndExcludedPathsAreLeftOut() {
        write("flat/a.txt", "a");
        write("flat/sub/b.txt", "b");
        write("deep/c.txt", "c");
        write("deep/skip.txt", "skip");
        write("deep/skipped/d.txt", "d");
        Assert.Equal(new[] { path("deep/c.txt") + " added", path("flat/a.txt") + " added" },
            check(folder("flat", "false") + folder("deep", "true", "deep/skip.txt", "deep/skipped")));
    }
}
