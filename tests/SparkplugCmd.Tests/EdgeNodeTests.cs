using System.IO;
using Xunit;

namespace SparkplugCmd.Tests;

/// <summary>
/// The edgeNode commands; those that start a node use the broker on localhost:1883.
/// </summary>
public class EdgeNodeTests
{
    [Fact]
    public void Start_PublishesBirthsDataAndDeath()
    {
        // A fresh group per test keeps the consumer's subscription to other traffic on the shared
        // broker out of the assertions.
        var group = Cli.NewId("g");
        using var consumer = Cli.Start("consumer", "subscribePayload", group, "#", "#", "#", "!wait", "30");
        // The consumer must be subscribed before the node starts, or the births would be missed.
        consumer.WaitFor("Running");

        var (exitCode, output) = Cli.Run("edgeNode", "//localhost", group, "node", "start", "!wait", "3");

        Assert.Equal(0, exitCode);
        Assert.Contains("SystemConnectionStateChanged: Connected to //localhost", output);
        Assert.Contains($"Birth: Edge node {group}/node", output);
        Assert.Contains("Birth: Device data", output);
        // NDEATH is the node's last message, so waiting for it ensures the earlier births and data
        // are already in the consumer output.
        consumer.WaitFor($"NDEATH {group}/node");
        Assert.Contains($"DBIRTH {group}/node/data", consumer.Output);
        Assert.Contains("[Static/Int8Value, 0 {Int8}]", consumer.Output);
        Assert.Contains($"NDATA {group}/node", consumer.Output);
        Assert.Contains("[Random, 0", consumer.Output);
    }

    [Fact]
    public void Interactive_PerformRebirthAndStopActOnTheStartedNode()
    {
        var group = Cli.NewId("g");
        using var consumer = Cli.Start("consumer", "subscribePayload", group, "#", "#", "#", "!wait", "30");
        consumer.WaitFor("Running");
        using var node = Cli.Start("-i", "--applicationSetup", "false");
        // The node started here stays in the interactive session, so the following lines act on
        // it.
        node.WriteLine($"edgeNode //localhost {group} node start !sustain 1");
        node.WriteLine("edgeNode performRebirth");
        node.WriteLine("edgeNode stop");
        // After stop this rebirth has no started node, so it yields the single expected failure.
        node.WriteLine("edgeNode performRebirth");

        var (_, output) = node.WaitForExit();

        consumer.WaitFor($"NDEATH {group}/node");
        // Two births: one from start and one from the first performRebirth; the one after stop
        // publishes nothing.
        Assert.Equal(2, consumer.Output.Split($"NBIRTH {group}/node").Length - 1);
        Assert.Equal(1, output.Split("*** Failure: The edge node is not started.").Length - 1);
    }

    [Fact]
    public void DeviceWriteMetric_WritesThroughTheMetric()
    {
        var (exitCode, output) = Cli.Run("edgeNode", "device", "console", "writeMetric", "WriteLine", "Hello");

        Assert.Equal(0, exitCode);
        Assert.Contains("Hello", output);
    }

    [Theory]
    [InlineData("readMetric Nope", "Metric 'Nope' does not exist.")]
    [InlineData("writeMetric WriteFailure [Int32]1", "Writing metric 'WriteFailure' has failed.")]
    [InlineData("device console readMetric Write", "Metric 'Write' is not readable.")]
    [InlineData("device nope readMetric Simple", "Device 'nope' does not exist.")]
    public void MetricErrors_AreFailedOperations(string command, string failure)
    {
        // Splitting on spaces means no case can hold an argument with a space inside it.
        var (exitCode, output) = Cli.Run(("edgeNode " + command).Split(' '));

        Assert.Equal(1, exitCode);
        Assert.Contains(failure, output);
    }

    [Theory]
    [InlineData("edgeNode")]
    [InlineData("consumer")]
    public void LicenseInfoProvider_SaysNoLicenseIsRegistered(string command)
    {
        var (exitCode, output) = Cli.Run(command, "getService", "licenseInfoProvider");

        Assert.Equal(0, exitCode);
        Assert.Contains("EasySparkplug: no license is registered; the component runs unlicensed", output);
    }

    [Theory]
    [InlineData("appsettings.json", "{{\"EasySparkplugEdgeNode\": {{\"GroupId\": \"{0}\"}}}}")]
    [InlineData("appsettings.ini", "[EasySparkplugEdgeNode]\nGroupId={0}")]
    [InlineData(".config/SparkplugCmd/appsettings.json", "{{\"EasySparkplugEdgeNode\": {{\"GroupId\": \"{0}\"}}}}")]
    [InlineData("appsettings.xml", "<configuration><EasySparkplugEdgeNode><GroupId>{0}</GroupId></EasySparkplugEdgeNode></configuration>")]
    public void ConfigurationFile_SetsTheEdgeNodeDefaults(string fileName, string content)
    {
        var group = Cli.NewId("g");
        var folder = Cli.NewFolder();
        // This creates the nested folder for the .config case; for a bare file name it is the
        // existing folder, which is not an error.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, fileName))!);
        File.WriteAllText(Path.Combine(folder, fileName), string.Format(content, group));
        using var node = Cli.StartIn(folder, "edgeNode", "start", "!wait", "1");

        var (_, output) = node.WaitForExit();

        // The group comes from the file, while the node name stays the built-in default.
        Assert.Contains($"Birth: Edge node {group}/easySparkplugDemo", output);
    }

    [Theory]
    [InlineData("EasySparkplugEdgeNode", "SystemDescriptor", "edgeNode", "//localhost", "start")]
    [InlineData("EasySparkplugConsumer", "ImplicitHostDescriptor", "consumer", "//localhost", "subscribePayload")]
    public void BrokerArgument_KeepsTheConfiguredClientId(string section, string descriptor, params string[] args)
    {
        var clientId = Cli.NewId("c");
        // The second process below connects with this same client id, and the broker then drops
        // this connection.
        using var node = Cli.Start("edgeNode", "--clientId", clientId, "//localhost", Cli.NewId("g"), "start", "!wait", "6");
        node.WaitFor("Running");
        var folder = Cli.NewFolder();
        File.WriteAllText(Path.Combine(folder, "appsettings.json"),
            $"{{\"{section}\": {{\"{descriptor}\": {{\"ConnectionDescriptor\": {{\"ClientId\": \"{clientId}\"}}}}}}}}");
        using var other = Cli.StartIn(folder, [.. args, "!wait", "1"]);
        other.WaitForExit();

        // Seeing the disconnect proves the broker argument did not replace the client id from the
        // configuration file.
        node.WaitFor("SystemConnectionStateChanged: Disconnected from //localhost");
        Assert.Equal(0, node.WaitForExit().ExitCode);
    }
}
