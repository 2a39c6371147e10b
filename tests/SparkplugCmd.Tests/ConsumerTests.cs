using System.Threading;
using Xunit;

namespace SparkplugCmd.Tests;

/// <summary>
/// The consumer commands, against an edge node started by the program in another process.
/// </summary>
public class ConsumerTests
{
    /// <summary>
    /// The node runs for "!wait 40", longer than any consumer's "!wait 30", so it stays up for
    /// every step of a test; waiting for "Running" keeps commands from racing its start.
    /// </summary>
    private static Cli StartNode(string group, params string[] edgeNodeOptions)
    {
        var node = Cli.Start(["edgeNode", .. edgeNodeOptions, "//localhost", group, "node", "start", "!wait", "40"]);
        node.WaitFor("Running");
        return node;
    }

    [Fact]
    public void SubscribePayload_KeepsTheNamedMetricsAndDeliversRebirths()
    {
        // A group of its own keeps this test apart from the others using the same broker.
        var group = Cli.NewId("g");
        using var node = StartNode(group);
        using var consumer = Cli.Start("consumer", "subscribePayload", group, "#", "#", "Static/#", "!wait", "30");
        consumer.WaitFor("Running");

        // The consumer subscribed after the node's birth, so it sees births only once a rebirth is
        // asked for.
        Assert.Equal(0, Cli.Run("consumer", "edgeNodeRebirth", group, "node").ExitCode);

        consumer.WaitFor($"DBIRTH {group}/node/data");
        consumer.WaitFor("[Static/Int32Value, 0 {Int32}]");
        node.WaitFor("Rebirth: Device data");
        // The "Static/#" filter drops the Random metrics, so none may show up.
        Assert.DoesNotContain("[Random", consumer.Output);
    }

    [Fact]
    public void SubscribePayload_DeliverCompleteDatasetGivesTheLastKnownMetrics()
    {
        var group = Cli.NewId("g");
        using var node = StartNode(group);
        using var consumer = Cli.Start("consumer", "subscribePayload", group, "node", "demo", "#",
            "--deliverCompleteDataset", "true", "!wait", "30");
        consumer.WaitFor("Running");
        Cli.Run("consumer", "edgeNodeRebirth", group, "node");

        consumer.WaitFor($"DDATA {group}/node/demo");
        // Gives the rest of the dataset time to be printed after the DDATA line.
        Thread.Sleep(500);

        // Only output from the first DDATA on counts, so Simple must come with the data message
        // and not from the birth.
        var data = consumer.Output[consumer.Output.IndexOf($"DDATA {group}/node/demo")..];
        Assert.Contains("[Simple, 0 {Int32}]", data);
    }

    [Fact]
    public void SubscribeMetric_DeliversUnknownMetricsOnlyWhenAllowed()
    {
        var group = Cli.NewId("g");
        using var node = StartNode(group);
        using var known = Cli.Start("consumer", "subscribeMetric", group, "node", "#", "Random", "!wait", "30");
        using var unknown = Cli.Start("consumer", "subscribeMetric", group, "node", "#", "Random",
            "--allowUnknownMetrics", "true", "!wait", "30");
        using var historical = Cli.Start("consumer", "subscribeMetric", group, "node", "#", "Random",
            "--allowUnknownMetrics", "true", "--historicalFilter", "True", "!wait", "30");
        using var status = Cli.Start("consumer", "subscribeMetric", group, "node", "#", "Random",
            "--allowUnknownMetrics", "true", "--componentTypes", "PrimaryApplicationStatus", "!wait", "30");
        historical.WaitFor("Running");
        status.WaitFor("Running");

        unknown.WaitFor($"MetricNotification: {group}/node Random = ");
        // Without allowing unknown metrics, nothing is delivered until a birth has been seen.
        Assert.DoesNotContain("MetricNotification", known.Output);
        Cli.Run("consumer", "edgeNodeRebirth", group, "node");
        known.WaitFor($"MetricNotification: {group}/node Random = ");
        // Longer than the publishing period, so the filtered consumers would have had a chance to
        // report.
        Thread.Sleep(1500);
        Assert.DoesNotContain("MetricNotification", historical.Output);
        Assert.DoesNotContain("MetricNotification", status.Output);
    }

    [Fact]
    public void PublishMetric_WritesTheMetricOfTheNodeOrDevice()
    {
        var group = Cli.NewId("g");
        using var node = StartNode(group);
        using var consumer = Cli.Start("consumer", "subscribeMetric", group, "node", "data", "Static/#",
            "--allowUnknownMetrics", "true", "!wait", "30");
        consumer.WaitFor("Running");

        Assert.Equal(0, Cli.Run("consumer", "publishMetric", "Static/Int32Value", "[Int32]3141", group, "node", "data").ExitCode);
        Cli.Run("consumer", "publishMetric", "Static/Int8Value", "[SByte]-5", group, "node", "data");
        // The value is given as Int32 but sent as Int64, which the node reports back.
        Cli.Run("consumer", "publishMetric", "Simple", "[Int32]9", group, "node", "--dataType", "Int64");
        Cli.Run("consumer", "publishMetric", "Static/DateTimeValue", "[DateTime]2026-01-01T10:00:00Z", group, "node", "data");

        node.WaitFor($"MetricNotification: {group}/node/data Static/Int32Value = 3141 {{Int32}}");
        node.WaitFor($"MetricNotification: {group}/node/data Static/Int8Value = -5 {{Int8}}");
        node.WaitFor($"MetricNotification: {group}/node Simple = 9 {{Int64}}");
        node.WaitFor($"MetricNotification: {group}/node/data Static/DateTimeValue = 2026-01-01T10:00:00.0000000Z {{DateTime}}");
        consumer.WaitFor($"{group}/node/data Static/Int32Value = 3141 {{Int32}}");
        consumer.WaitFor($"{group}/node/data Static/Int8Value = -5 {{Int8}}");
    }

    [Fact]
    public void PublishMetric_ByAliasNeedsABirthSeenBefore()
    {
        var group = Cli.NewId("g");
        using var node = StartNode(group);
        using var consumer = Cli.Start("-i", "--applicationSetup", "false");
        // The interactive session keeps one consumer across commands, so a birth seen there
        // supplies the alias.
        var publish = $"consumer publishMetric Simple [Int32]11 {group} node --metricIdentificationMode Alias";

        consumer.WriteLine(publish);
        consumer.WaitFor($"*** Failure: No alias of metric 'Simple' is known from a birth of '{group}/node'.");
        consumer.WriteLine($"consumer edgeNodeRebirth {group} node");
        node.WaitFor("Rebirth: Device demo");
        // Lets the birth reach the consumer before the alias is used.
        Thread.Sleep(500);
        consumer.WriteLine(publish);

        node.WaitFor($"MetricNotification: {group}/node Simple = 11 {{Int32}}");
    }

    [Fact]
    public void HostId_PublishesStateThatAPrimaryHostNodeWaitsFor()
    {
        var group = Cli.NewId("g");
        var host = Cli.NewId("h");
        using var node = StartNode(group, "--primaryHostId", host);
        // With a primary host set, the node holds back its birth until that host reports online.
        Thread.Sleep(1000);
        Assert.DoesNotContain("Birth:", node.Output);

        var (_, output) = Cli.Run("consumer", "--hostId", host, "subscribePayload",
            "--componentTypes", "PrimaryApplicationStatus", "!wait", "2");

        node.WaitFor($"Birth: Edge node {group}/node");
        Assert.Contains($"STATE {host}: online", output);
        Assert.DoesNotContain("DATA", output);
        // Once the host's process has ended, its state reads offline.
        var (_, later) = Cli.Run("consumer", "subscribePayload", "--componentTypes", "PrimaryApplicationStatus", "!wait", "1");
        Assert.Contains($"STATE {host}: offline", later);
    }

    [Fact]
    public void SparkplugVersionAndClientId_TakeEffect()
    {
        var group = Cli.NewId("g");
        var clientId = Cli.NewId("c");
        using var node = StartNode(group, "--sparkplugVersion", "PayloadA", "--clientId", clientId);
        using var consumer = Cli.Start("consumer", "//localhost", "--sparkplugVersion", "PayloadA", "subscribePayload",
            group, "#", "#", "#", "!wait", "30");
        consumer.WaitFor("Running");

        Cli.Run("consumer", "--sparkplugVersion", "PayloadA", "edgeNodeRebirth", group, "node");
        consumer.WaitFor($"NBIRTH {group}/node");
        // A second connection with the same MQTT client id makes the broker drop the first one.
        Cli.Run("edgeNode", "--clientId", clientId, "//localhost", Cli.NewId("g"), "start", "!wait", "1");

        consumer.WaitFor("[Simple, 0 {Int32}]");
        node.WaitFor("SystemConnectionStateChanged: Disconnected from //localhost");
    }

    [Fact]
    public void Plugins_ListsTheConsumersParts()
    {
        var (exitCode, output) = Cli.Run("consumer", "plugins");

        Assert.Equal(0, exitCode);
        Assert.Contains("MQTT transport: MQTTnet 5.2.0", output);
        Assert.Contains("Sparkplug B payload encoding: Google.Protobuf 3.36.2", output);
    }
}
