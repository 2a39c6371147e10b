using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplugComponents.Subscriptions;
using Microsoft.Extensions.Configuration;
using OpcLabs.CommandLine.Commands;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions;
using OpcLabs.BaseLib.Collections.Generic.Extensions;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class EdgeNode Command
/// </summary>
internal class EdgeNodeCommand : TargetObjectCommand<EasySparkplugEdgeNode>
{
/// <summary>
/// Initializes a new instance of the <see cref="EdgeNodeCommand"/> class.
/// </summary>
public EdgeNodeCommand(CommandLineApplication application,
    CommandBase parentCommand)
    : base(Check.PassThroughNonNull(application, nameof(application)), CreateEdgeNode, parentCommand, null, 1)
{
    application.Description = "Acts as Sparkplug Edge Node";
}

// ------------------------------------------------------------------------

/// <summary>
/// Adds this <see cref="EdgeNodeCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    // The part before the bar is the command name and the part after it is its short alias, so
    // both "edgeNode" and "en" select this command.
    parentCommand.AddCommand("edgeNode|en",
        app => new EdgeNodeCommand(app, parentCommand));
}

/// <summary>
/// Called by the base class to build the target edge node; every child command reads its node back
/// through the parent's Target.
/// </summary>
private static EasySparkplugEdgeNode CreateEdgeNode(CommandBase command)
{
    // The node takes its settings from the configuration registered in the service provider, which
    // must be present.
    var result = new EasySparkplugEdgeNode(command.ServiceProvider.GetRequiredServiceNonNull<IConfiguration>());
    // The node itself and the "demo" device each get their own set from a separate Create call, so
    // the two never share metric objects.
    result.Metrics.AddRange(SparkplugEdgeNodeDemoLibrary.DemoMetrics.Create());
    result.Devices.Add(new SparkplugDevice("console", SparkplugEdgeNodeDemoLibrary.ConsoleMetrics.Create()));
    result.Devices.Add(new SparkplugDevice("data", SparkplugEdgeNodeDemoLibrary.DataMetrics.Create()));
    result.Devices.Add(new SparkplugDevice("demo", SparkplugEdgeNodeDemoLibrary.DemoMetrics.Create()));
    return result;
}

/// <summary>
/// Resets all the parameters, options, or commands of the command.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
protected override void Reset(CommandBase parentCommand)
{
    // The base reset runs first so that the arguments, options and child commands added below land
    // on a freshly cleared command.
    base.Reset(parentCommand);
    // Arguments
    this.AddArgument("resourceDescriptor", $"Sparkplug broker descriptor (default {EasySparkplugEdgeNodeCore.DefaultSystemDescriptor.ConnectionDescriptor.BrokerDescriptor})", (application, argument) => this.Target.SystemDescriptor.ConnectionDescriptor.BrokerDescriptor = new SparkplugBrokerDescriptor(argument.ValueNotNull()));
    this.AddArgument("groupId", "Group ID (default easyGroup)", (application, argument) => this.Target.GroupId = argument.ValueNotNull());
    this.AddArgument("edgeNodeId", "Edge Node ID (default )", (application, argument) => this.Target.EdgeNodeId = argument.ValueNotNull());
    // Parameters
    var sparkplugVersionParameter = this.AddParameter("sparkplugVersion", EnumUtilities.NameChoiceSyntaxString(typeof(SparkplugVersions)));
    // Options
    this.AddOption("--clientId|-ci <string>", $"Client ID", (application, option) => this.Target.SystemDescriptor.ConnectionDescriptor.ClientId = option.ValueNotNull());
    // Each option handler writes straight into the node's settings, so options only take effect if
    // they are parsed before a child command such as start runs.
    this.AddOption("--primaryHostId|-phi <string>", $"Primary Host ID", (application, option) => this.Target.PrimaryHostId = option.ValueNotNull());
    // The value is parsed by name against the SparkplugVersions enumeration; the parameter built
    // above lists the accepted names in the help text.
    this.AddOption($"--sparkplugVersion|-sv {sparkplugVersionParameter}", "Sparkplug version", (application, option) => this.Target.SystemDescriptor.SparkplugVersion = ParseEnum<SparkplugVersions>(option.ValueNotNull()));
    // Commands
    DeviceCommand.AddToParent(this);
    // Child commands are registered in alphabetical order, which is the order they appear in.
    GetServiceCommand.AddToParent(this);
    PerformRebirthCommand.AddToParent(this);
    ReadMetricCommand.AddToParent(this);
    StartCommand.AddToParent(this);
    StopCommand.AddToParent(this);
    WriteMetricCommand.AddToParent(this);
    // Examples
    this.AddUsageExample($"");
    // Each example is the text after this command: an empty one runs with every default, and
    // "start !sustain" passes a sustain option to the start child.
    this.AddUsageExample("start");
    this.AddUsageExample($"mqtt://test.mosquitto.org start");
    this.AddUsageExample($"//localhost myGroup myEdgeNode start");
    this.AddUsageExample($"start !sustain");
    this.AddUsageExample($"--sparkplugVersion {nameof(SparkplugVersions.PayloadA)} start");
    this.AddUsageExample($"stop");
}
}

// ----------------------------------------------------------------------------
}
