using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.CommandLine.Commands;

namespace SparkplugCmd.Commands.EdgeNode
{
// ----------------------------------------------------------------------------

/// <summary>
/// Class GetServiceCommand
/// </summary>
internal class GetServiceCommand: CommonCommand
{
/// <summary>
/// Initializes a new instance of the <see cref="GetServiceCommand"/> class.
/// </summary>
public GetServiceCommand(CommandLineApplication application,
    CommandBase parentCommand)
    : base(Always.PassThroughNonNull(application, nameof(application)), parentCommand, Always.PassThroughNonNull(parentCommand, nameof(parentCommand)).ServiceProvider, null, 0)
{
    // The parent's service provider is handed on, so services resolved here come from the same
    // container as the edge node.
    application.Description = "Get specified service, for further operations";
}

/// <summary>
/// Adds this <see cref="GetServiceCommand"/> to the passed parent.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
public static void AddToParent(CommandBase parentCommand)
{
    parentCommand.AddCommand("getService|gs",
        app => new GetServiceCommand(app, parentCommand));
}

/// <summary>
/// Resets all the parameters, options, or commands of the command.
/// </summary>
/// <param name="parentCommand">Command object that represents the parent command.</param>
protected override void Reset(CommandBase parentCommand)
{
    // The only child is the license information provider; this command has no arguments,
    // parameters or options of its own.
    base.Reset(parentCommand);
    // Arguments
    // Parameters
    // Options
    // Commands
    LicenseInfoProviderCommand.AddToParent(this);
    // Examples
}
}

// ----------------------------------------------------------------------------
}
