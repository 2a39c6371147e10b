using OpcLabs.EasySparkplug;
using OpcLabs.CommandLine.Commands;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class Stop Command
/// </summary>
public class StopCommand: ActionCommand
{
/// <summary>
/// Initializes a new instance of the <see cref="StopCommand"/> class.
/// </summary>
public StopCommand(CommandLineApplication application, CommandBase parentCommand)
    : base(Always.PassThroughNonNull(application, nameof(application)), parentCommand)
{
    application.Description = "Stop the Sparkplug Edge Node";
}

/// <summary>
/// Adds this <see cref="StopCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    Always.RequiresNotNull(parentCommand, nameof(parentCommand));
    parentCommand.AddCommand("stop",
        app => new StopCommand(app, parentCommand));
}

/// <summary>
/// The parent must be an EdgeNodeCommand; any other parent makes this cast throw.
/// </summary>
public IEasySparkplugEdgeNode EdgeNode => ((EdgeNodeCommand)this.ParentCommand).Target;

/// <summary>
/// Performs the actual action associated with this command.
/// </summary>
/// <returns></returns>
protected override bool ExecuteCommand()
{
    this.ExecuteStop(this.EdgeNode);
    return true;
}

private void ExecuteStop(IEasySparkplugEdgeNode edgeNode)
{
    // Stop is called directly rather than through TryOperation, so an exception from it reaches
    // the caller.
    edgeNode.Stop();
}
}

// ----------------------------------------------------------------------------
}
