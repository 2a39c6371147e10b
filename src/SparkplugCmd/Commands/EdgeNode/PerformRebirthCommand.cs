using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplugComponents.Subscriptions;
using Microsoft.Extensions.Configuration;
using OpcLabs.CommandLine.Commands;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions;
using OpcLabs.BaseLib.Collections.Generic.Extensions;
using OpcLabs.CommandLine;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class PerformRebirth Command
/// </summary>
internal class PerformRebirthCommand: ActionCommand
{
/// <summary>
/// The basic example is empty because the command takes no arguments.
/// </summary>
public const string BasicUsageExample = "";

/// <summary>
/// Initializes a new instance of the <see cref="PerformRebirthCommand"/> class.
/// </summary>
public PerformRebirthCommand(CommandLineApplication application,
    CommandBase parentCommand)
    : base(Check.PassThroughNonNull(application, nameof(application)), parentCommand, null, -1)
{
    application.Description = "Performs an edge node rebirth";
}

/// <summary>
/// Adds this <see cref="PerformRebirthCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    parentCommand.AddCommand("performRebirth|pr",
        app => new PerformRebirthCommand(app, parentCommand));
}

/// <summary>
/// The parent must be a TargetObjectCommand whose target implements IEasySparkplugEdgeNode; any
/// other parent makes this cast throw.
/// </summary>
public IEasySparkplugEdgeNode EdgeNode => (IEasySparkplugEdgeNode)((TargetObjectCommand)this.ParentCommand).Target;

/// <summary>
/// Performs the actual action associated with this command.
/// </summary>
/// <returns></returns>
protected override bool ExecuteCommand()
{
    this.ExecutePerformRebirthCommand(this.EdgeNode);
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
    // Examples
    this.AddUsageExample($"");
}

private void ExecutePerformRebirthCommand(IEasySparkplugEdgeNode edgeNode)
{
    // TryOperation shows the progress message and runs the rebirth; its result is ignored, so
    // ExecuteCommand always returns true.
    this.TryOperation("Performing rebirth...", edgeNode.PerformRebirth);
}
}

// ----------------------------------------------------------------------------
}
