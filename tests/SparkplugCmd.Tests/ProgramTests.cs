using System.IO;
using Xunit;

namespace SparkplugCmd.Tests;

/// <summary>
/// The application as a whole: usage, help, response files, usage errors and interactive mode.
/// </summary>
public class ProgramTests
{
    [Fact]
    public void NoArguments_PrintsUsageExamples()
    {
        var (exitCode, output) = Cli.Run();

        Assert.Equal(0, exitCode);
        Assert.Contains("Usage examples", output);
        Assert.Contains("SparkplugCmd edgeNode start", output);
        Assert.Contains("SparkplugCmd -i", output);
    }

    [Theory]
    [InlineData("", "edgeNode|en", "Use 'SparkplugCmd @<file>'")]
    [InlineData("edgeNode", "Version4_0|PayloadA", "SparkplugCmd edgeNode //localhost myGroup myEdgeNode start")]
    [InlineData("consumer subscribePayload", "--deliverCompleteDataset", "PrimaryApplicationStatus|Payload")]
    public void Help_ListsTheCommandsParts(string command, string part, string otherPart)
    {
        // Trim turns " -?" into "-?" for the empty command, so no empty argument is passed.
        var (exitCode, output) = Cli.Run((command + " -?").Trim().Split(' '));

        Assert.Equal(0, exitCode);
        Assert.Contains(part, output);
        Assert.Contains(otherPart, output);
    }

    [Fact]
    public void ResponseFile_RunsTheArgumentsInIt()
    {
        var folder = Cli.NewFolder();
        File.WriteAllText(Path.Combine(folder, "args.txt"), "edgeNode writeMetric Simple [Int32]5");
        using var cli = Cli.StartIn(folder, "@args.txt");

        var (exitCode, output) = cli.WaitForExit();

        Assert.Equal(0, exitCode);
        Assert.Contains("Writing metric...", output);
        Assert.DoesNotContain("Failure", output);
    }

    [Fact]
    public void UsageErrors_AreReportedWithExitStatusTwo()
    {
        var (exitCode, output) = Cli.Run("edgeNode", "--sparkplugVersion", "Nope", "readMetric", "Simple");
        Assert.Equal(2, exitCode);
        // A bad enum value is reported with the allowed choices.
        Assert.Contains("Version4_0|PayloadA", output);

        (exitCode, output) = Cli.Run("nonsense");
        Assert.Equal(2, exitCode);
        Assert.Contains("nonsense", output);
    }

    [Fact]
    public void Interactive_FirstUseRunsSetupOnceAndSavesTheChoice()
    {
        // A fresh folder has no saved setup choice, so the first interactive use asks.
        var folder = Cli.NewFolder();
        using (var first = Cli.StartIn(folder, "-i"))
        {
            first.WriteLine("edgeNode readMetric Simple");
            // Answers the setup prompt shown before the first command runs.
            first.WriteLine("y");
            var (exitCode, output) = first.WaitForExit();
            Assert.Equal(0, exitCode);
            Assert.Contains("Usage telemetry allowed.", output);
            Assert.Contains("0 {Int32}", output);
        }

        // Same folder, so the saved choice is found and setup does not run by itself again.
        using var second = Cli.StartIn(folder, "-i");
        second.WriteLine("edgeNode readMetric Simple");
        second.WriteLine("application setup");
        second.WriteLine("n");
        var (_, secondOutput) = second.WaitForExit();
        // The only setup here is the one requested explicitly by "application setup".
        Assert.Equal(1, Occurrences(secondOutput, "Application setup:"));
        Assert.Contains("Usage telemetry not allowed.", secondOutput);
    }

    [Theory]
    [InlineData("false", 0)]
    [InlineData("true", 1)]
    public void Interactive_ApplicationSetupOptionSkipsOrForcesSetup(string applicationSetup, int setups)
    {
        using var cli = Cli.Start("-i", "--applicationSetup", applicationSetup);
        cli.WriteLine("edgeNode readMetric Simple");
        cli.WriteLine("n");

        var (_, output) = cli.WaitForExit();

        Assert.Equal(setups, Occurrences(output, "Application setup:"));
    }

    [Fact]
    public void Interactive_KeepsStateBetweenLines()
    {
        using var cli = Cli.Start("-i", "--applicationSetup", "false");
        cli.WriteLine("edgeNode writeMetric Simple [Int32]7");
        cli.WriteLine("edgeNode readMetric Simple");
        cli.WriteLine("edgeNode device demo readMetric Simple");
        cli.WriteLine("edgeNode device data writeMetric Static/Int32Value [Int32]8");
        cli.WriteLine("edgeNode device data readMetric Static/Int32Value");
        cli.WriteLine("edgeNode performRebirth");
        cli.WriteLine("exit");

        var (_, output) = cli.WaitForExit();

        Assert.Contains("7 {Int32}", output);
        Assert.Contains("0 {Int32}", output);
        Assert.Contains("8 {Int32}", output);
        // The node's Simple holds 7 while the demo device's Simple is still 0; the order check
        // ties each value to its line.
        Assert.True(output.IndexOf("7 {Int32}") < output.IndexOf("0 {Int32}"), output);
        // performRebirth needs a started node, and none was started in this session.
        Assert.Contains("*** Failure: The edge node is not started.", output);
    }

    /// <summary>
    /// Counts non-overlapping occurrences: "xax" split on "x" gives 3 parts, so 2.
    /// </summary>
    private static int Occurrences(string text, string part) => text.Split(part).Length - 1;
}
