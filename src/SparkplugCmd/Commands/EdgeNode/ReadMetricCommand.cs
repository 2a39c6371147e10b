using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplugComponents.Subscriptions;
using Microsoft.Extensions.Configuration;
using OpcLabs.CommandLine.Commands;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions;
using OpcLabs.BaseLib.Collections.Generic.Extensions;
using OpcLabs.EasySparkplug.OperationModel;
using OpcLabs.CommandLine;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class ReadMetric Command
/// </summary>
internal class ReadMetricCommand: ArgumentsActionCommand<SparkplugMetricSubscriptionArguments>
{
/// <summary>
/// A metric name is a path; the example reads the Int32Value metric under the Static folder of the
/// demo metrics.
/// </summary>
public const string BasicUsageExample = "Static/Int32Value";

/// <summary>
/// Initializes a new instance of the <see cref="ReadMetricCommand"/> class.
/// </summary>
public ReadMetricCommand(CommandLineApplication application,
    CommandBase parentCommand)
    : base(Check.PassThroughNonNull(application, nameof(application)), parentCommand, -1, () => new())
{
    application.Description = "Reads data from a metric";
}

/// <summary>
/// Adds this <see cref="ReadMetricCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    parentCommand.AddCommand("readMetric|rm",
        app => new ReadMetricCommand(app, parentCommand));
}

/// <summary>
/// The edge node is reached through the ISparkplugProducer interface, so only the producer side of
/// the target is used for reading.
/// </summary>
public ISparkplugProducer Producer => (ISparkplugProducer)((TargetObjectCommand)this.ParentCommand).Target;

/// <summary>
/// Performs the actual action associated with this command.
/// </summary>
/// <returns></returns>
protected override bool ExecuteCommand()
{
    this.ExecuteReadMetricCommand(this.Producer, this.CurrentArguments);
    return true;
}

/// <summary>
/// Resets all the parameters, options, or commands of the command.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
protected override void Reset(CommandBase parentCommand)
{
    // The base reset runs first so that the metric name argument is added to a cleared command.
    base.Reset(parentCommand);
    // Arguments
    this.AddArgument("metricName", "Metric Name",
        (application, argument) => { this.CurrentArguments.MetricName = "#"; },
        (application, argument) => { this.CurrentArguments.MetricName = argument.ValueNotNull(); }
    );
    // Parameters
    // Options
    // Commands
    // Examples
    this.AddUsageExample(BasicUsageExample);
}

/// <summary>
/// A failed read sets no result, so the previous result object stays as it was.
/// </summary>
private void ExecuteReadMetricCommand(ISparkplugProducer producer, SparkplugMetricSubscriptionArguments metricSubscriptionArguments)
{
    // The value is captured inside the lambda, so it is declared outside and starts as null.
    SparkplugData? data = null;
    bool success = this.TryOperation("Reading metric...", () =>
    {
        data = producer.ReadMetric(metricSubscriptionArguments.MetricName);
    });
    // Without this check a failed read would store a null result.
    if (!success)
        return;
    this.SetResultObject(data);
}
}

// ----------------------------------------------------------------------------
}
