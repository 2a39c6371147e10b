using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SparkplugCmd.Tests;

/// <summary>
/// Runs the built SparkplugCmd as a user would, in a folder and home of its own, and collects what it writes.
/// </summary>
internal sealed class Cli : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    private Cli(string folder, string home, string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SparkplugCmd.dll"));
        foreach (var arg in args) startInfo.ArgumentList.Add(arg);
        startInfo.Environment["HOME"] = home;
        // A time zone away from UTC, so that a time that is not converted shows.
        startInfo.Environment["TZ"] = "Europe/Berlin";
        _process = Process.Start(startInfo)!;
        _process.OutputDataReceived += (_, e) => Append(e.Data);
        _process.ErrorDataReceived += (_, e) => Append(e.Data);
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "sparkplugcmd-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>Starts the program; the folder is both its working folder and its home.</summary>
    public static Cli StartIn(string folder, params string[] args) => new(folder, folder, args);

    public static Cli Start(params string[] args) => StartIn(NewFolder(), args);

    public static (int ExitCode, string Output) Run(params string[] args)
    {
        using var cli = Start(args);
        return cli.WaitForExit();
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    private void Append(string? line)
    {
        if (line is null) return;
        lock (_output) _output.AppendLine(line);
    }

    public void WriteLine(string line)
    {
        _process.StandardInput.WriteLine(line);
        _process.StandardInput.Flush();
    }

    /// <summary>Waits until the output holds the text, and fails when it does not come in time.</summary>
    public void WaitFor(string text, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!Output.Contains(text))
        {
            Assert.True(DateTime.UtcNow < deadline, $"'{text}' did not come; output:\n{Output}");
            Thread.Sleep(100);
        }
    }

    public (int ExitCode, string Output) WaitForExit(int seconds = 60)
    {
        _process.StandardInput.Close();
        Assert.True(_process.WaitForExit(seconds * 1000), $"The program did not end; output:\n{Output}");
        _process.WaitForExit();
        return (_process.ExitCode, Output);
    }

    public void Dispose()
    {
        if (!_process.HasExited) _process.Kill(true);
        _process.Dispose();
    }
}
