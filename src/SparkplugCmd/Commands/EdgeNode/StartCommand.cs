using System;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplugComponents.Subscriptions;
using Microsoft.Extensions.Configuration;
using OpcLabs.CommandLine.Commands;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions;
using System.Threading;
using OpcLabs.BaseLib.Extensions.Internal;
using Microsoft.Extensions.DependencyInjection;
using OpcLabs.EasySparkplug.OperationModel;
using OpcLabs.EasySparkplug.Services;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class Start command
/// </summary>
public partial class StartCommand : ActionCommand
{
/// <summary>
/// Initializes a new instance of the <see cref="StartCommand"/> class.
/// </summary>
public StartCommand(CommandLineApplication application, CommandBase parentCommand)
    : base(Always.PassThroughNonNull(application, nameof(application)), parentCommand)
{
    // The default time span is infinite, so without a wait or sustain limit the node keeps running
    // until it is stopped.
    application.Description = "Start the Sparkplug Edge Node and keep it running for certain timespan";
}

// ------------------------------------------------------------------------

/// <summary>
/// Adds this <see cref="StartCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    // The parent is checked here because it is also captured by the factory lambda that builds the
    // command.
    Always.RequiresNotNull(parentCommand, nameof(parentCommand));
    parentCommand.AddCommand("start",
        app => new StartCommand(app, parentCommand));
}

/// <summary>
/// Events are reported as declared on IEasySparkplugEdgeNode unless a handler passes an EventInfo
/// of its own.
/// </summary>
public override Type DefaultEventDeclaringType => typeof(IEasySparkplugEdgeNode);

public override bool GeneratesEvents => true;

public override object DefaultEventSender => this.EdgeNode;

/// <summary>
/// Each EventInfo is resolved once through reflection and used to label the events recorded by the
/// handlers below; GetRequiredEvent fails when the type is loaded if the event does not exist.
/// </summary>
private static readonly System.Reflection.EventInfo BirthEventInfo = typeof(ISparkplugProducerMonitoring).GetRequiredEvent(nameof(ISparkplugProducerMonitoring.Birth));
private static readonly System.Reflection.EventInfo DeathEventInfo = typeof(ISparkplugProducerMonitoring).GetRequiredEvent(nameof(ISparkplugProducerMonitoring.Death));
private static readonly System.Reflection.EventInfo MetricNotificationEventInfo = typeof(IEasySparkplugNotificationEvents).GetRequiredEvent(nameof(IEasySparkplugNotificationEvents.MetricNotification));
private static readonly System.Reflection.EventInfo PublishingErrorEventInfo = typeof(ISparkplugProducerEvents).GetRequiredEvent(nameof(ISparkplugProducerEvents.PublishingError));
private static readonly System.Reflection.EventInfo RebirthEventInfo = typeof(ISparkplugProducerMonitoring).GetRequiredEvent(nameof(ISparkplugProducerMonitoring.Rebirth));
private static readonly System.Reflection.EventInfo SystemConnectionStateChangedEventInfo = typeof(ISparkplugSystemConnectionMonitoring).GetRequiredEvent(nameof(ISparkplugSystemConnectionMonitoring.SystemConnectionStateChanged));

/// <summary>
/// The parent must be an EdgeNodeCommand; any other parent makes this cast throw.
/// </summary>
public EasySparkplugEdgeNode EdgeNode => ((EdgeNodeCommand)this.ParentCommand).Target;

private void EdgeNodeOnMetricNotification(object sender, EasySparkplugMetricNotificationEventArgs eventArgs)
{
    this.AddEvent(MetricNotificationEventInfo, sender, eventArgs);
}

private void EdgeNodeOnPublishingError(object sender, SparkplugProducerPublishingErrorEventArgs eventArgs)
{
    this.AddEvent(PublishingErrorEventInfo, sender, eventArgs);
}

private void EdgeNodeOnSystemConnectionStateChanged(object sender, SparkplugConnectionStateChangedEventArgs eventArgs)
{
    this.AddEvent(SystemConnectionStateChangedEventInfo, sender, eventArgs);
}

/// <summary>
/// Birth, death and rebirth come from a monitoring service on the node and on each device, and
/// these are hooked only where that service exists.
/// </summary>
private void HookEvents(EasySparkplugEdgeNode edgeNode)
{
    edgeNode.MetricNotification += this.EdgeNodeOnMetricNotification;
    edgeNode.PublishingError += this.EdgeNodeOnPublishingError;
    edgeNode.SystemConnectionStateChanged += this.EdgeNodeOnSystemConnectionStateChanged;
    var producerMonitoring = edgeNode.GetService<ISparkplugProducerMonitoring>();
    if (producerMonitoring is not null)
    {
        producerMonitoring.Birth += this.ProducerMonitoringOnBirth;
        producerMonitoring.Death += this.ProducerMonitoringOnDeath;
        producerMonitoring.Rebirth += this.ProducerMonitoringOnRebirth;
    }
    // Only devices present at hook time are subscribed; a device added later reports no birth,
    // death or rebirth events.
    foreach (var device in edgeNode.Devices)
    {
        var deviceProducerMonitoring = device.GetService<ISparkplugProducerMonitoring>();
        if (deviceProducerMonitoring is not null)
        {
            deviceProducerMonitoring.Birth += this.ProducerMonitoringOnBirth;
            deviceProducerMonitoring.Death += this.ProducerMonitoringOnDeath;
            deviceProducerMonitoring.Rebirth += this.ProducerMonitoringOnRebirth;
        }
    }
}

/// <summary>
/// Starts the edge node with the events hooked, and keeps the action going for its time span. The
/// events are unhooked at the end, but the node stays started, so that a later "stop" stops it.
/// </summary>
private void ExecuteStart(EasySparkplugEdgeNode edgeNode)
{
    this.ExecuteSynchronously(
        () =>
        {
            this.HookEvents(edgeNode);
            this.TryOperation("Starting edge node...", edgeNode.Start);
            return edgeNode;
        },
        this.UnhookEvents);
}

/// <summary>
/// An infinite default keeps the node running until something stops it.
/// </summary>
protected override TimeSpan? GetDefaultNullableExecutionTimeSpan()
{
    return System.Threading.Timeout.InfiniteTimeSpan;
}

/// <summary>
/// One handler serves both the node and its devices; the sender tells them apart.
/// </summary>
private void ProducerMonitoringOnBirth(object sender, EventArgs eventArgs)
{
    this.AddEvent(BirthEventInfo, sender, eventArgs);
}

private void ProducerMonitoringOnDeath(object sender, EventArgs eventArgs)
{
    this.AddEvent(DeathEventInfo, sender, eventArgs);
}

private void ProducerMonitoringOnRebirth(object sender, EventArgs eventArgs)
{
    this.AddEvent(RebirthEventInfo, sender, eventArgs);
}

/// <summary>
/// Performs the actual action associated with this command.
/// </summary>
/// <returns></returns>
protected override bool ExecuteCommand()
{
    this.ExecuteStart(this.EdgeNode);
    return true;
}

/// <summary>
/// Resets all the parameters, options, or commands of the command.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
protected override void Reset(CommandBase parentCommand)
{
    base.Reset(parentCommand);
    // Arguments
    // Parameters
    // Options
    // Commands
    SustainCommand.AddToParent(this);
    // The wait command is offered only outside interactive mode.
    if (!this.IsInteractive)
        WaitCommand.AddToParent(this);
    // Examples
}

/// <summary>
/// This must mirror HookEvents exactly, since a handler left subscribed keeps this command
/// reachable from the node.
/// </summary>
private void UnhookEvents(EasySparkplugEdgeNode edgeNode)
{
    edgeNode.MetricNotification -= this.EdgeNodeOnMetricNotification;
    edgeNode.PublishingError -= this.EdgeNodeOnPublishingError;
    edgeNode.SystemConnectionStateChanged -= this.EdgeNodeOnSystemConnectionStateChanged;
    var producerMonitoring = edgeNode.GetService<ISparkplugProducerMonitoring>();
    if (producerMonitoring is not null)
    {
        producerMonitoring.Birth -= this.ProducerMonitoringOnBirth;
        producerMonitoring.Death -= this.ProducerMonitoringOnDeath;
        producerMonitoring.Rebirth -= this.ProducerMonitoringOnRebirth;
    }
    // Devices added after hooking were never subscribed, so removing the handler from them does
    // nothing.
    foreach (var device in edgeNode.Devices)
    {
        var deviceProducerMonitoring = device.GetService<ISparkplugProducerMonitoring>();
        if (deviceProducerMonitoring is not null)
        {
            deviceProducerMonitoring.Birth -= this.ProducerMonitoringOnBirth;
            deviceProducerMonitoring.Death -= this.ProducerMonitoringOnDeath;
            deviceProducerMonitoring.Rebirth -= this.ProducerMonitoringOnRebirth;
        }
    }
}
}

// ----------------------------------------------------------------------------
}
