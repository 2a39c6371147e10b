using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;
namespace SparkplugCmd.Commands.Consumer;
/// <summary>
/// "EdgeNode Rebirth" command.
/// </summary>
internal class EdgeNodeRebirthCommand : ArgumentsActionCommand<SparkplugPublicationArguments>
{
    #region Constructor and Factory Methods
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="application"> Command-line arguments driver. </param>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// Use the <see cref="AddToParent(CommandBase)"/> rather than this constructor to create new instances.
    /// </remarks>
    public EdgeNodeRebirthCommand(CommandLineApplication application, CommandBase parentCommand)
        : base(Check.PassThroughNonNull(application), parentCommand, argumentSetIndex: -1, () => new())
    {
        // This command sends a rebirth request to a single edge node, identified by the group and
        // edge node IDs given as arguments.
        application.Description = "Publishes a command to rebirth an edge node";
    }

    /// <summary>
    /// Factory method that creates a new instance of <see cref="EdgeNodeRebirthCommand"/> and adds it to the parent command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// This is usually the only method that client code uses directly,
    /// i.e. creation of an instance of this command is a side effect of calling this method.
    /// The constructor should be used rather than this method only in cases where the commands are created dynamically (using reflection).
    /// </remarks>
    public static void AddToParent(CommandBase parentCommand)
    {
        // This registers the command as "edgeNodeRebirth" with the short alias "enr". The Consumer
        // property casts ParentCommand to ConsumerCommand, so this should only be added under a
        // consumer.
        parentCommand.AddCommand("edgeNodeRebirth|enr", app => new EdgeNodeRebirthCommand(app, parentCommand));
    }
    #endregion

    #region Non-Command Methods
    /// <summary>
    /// Consumer object of the parent <see cref="ConsumerCommand"/>.
    /// </summary>
    public IEasySparkplugConsumer Consumer => ((ConsumerCommand)ParentCommand).Target;
    #endregion

    #region Command-Specific Methods
    /// <summary>
    /// Executes the current command.
    /// </summary>
    /// <returns>
    /// If <c>true</c>, execution of all pending actions should continue.
    /// If <c>false</c>, execution of all pending actions should immediately stop.
    /// </returns>
    protected override bool ExecuteCommand()
    {
        // The host descriptor, group ID and edge node ID come from the arguments that
        // SparkplugCommandParts registered in Reset.
        ExecuteEdgeNodeRebirthCommand(Consumer, CurrentArguments);
        // Returning true lets later pending actions run even when the rebirth request fails inside
        // TryOperation.
        return true; // Continue
    }

    /// <summary>
    /// Resets the command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// Note that this is not designed to be used as something that a user can invoke while working with the command,
    /// but rather a programming-time tool that can be used by the programmer of the command
    /// when the command is created, in order to make sure the command has properly defined structure.
    /// It is often used by the constructor of the particular command.
    /// </remarks>
    protected override void Reset(CommandBase parentCommand)
    {
        // The base reset runs before the shared Sparkplug arguments are added.
        base.Reset(parentCommand);

        // This adds the shared Sparkplug publication arguments, which bind to CurrentArguments;
        // the usage example passes a group ID and an edge node ID. The two false flags are passed
        // through to that shared helper unchanged.
        SparkplugCommandParts.Arguments(this, () => CurrentArguments, false, false);

        // Usage examples
        AddUsageExample(BasicUsageExample);
    }
    #endregion

    #region Command-Specific Auxiliary Methods
    /// <summary>
    /// Executes "EdgeNode Rebirth" command.
    /// </summary>
    /// <param name="consumer"> Consumer to use. </param>
    /// <param name="publicationArguments"> Publication arguments to use. </param>
    private void ExecuteEdgeNodeRebirthCommand(IEasySparkplugConsumer consumer, SparkplugPublicationArguments publicationArguments)
    {
        // Only the host descriptor, group ID and edge node ID are passed; the call uses no other
        // publication arguments.
        TryOperation("Publishing edge node rebirth command...", () =>
            consumer.EdgeNodeRebirth(publicationArguments.HostDescriptor, publicationArguments.GroupId, publicationArguments.EdgeNodeId));
    }
    #endregion

    #region Data Members
    /// <summary>
    /// Basic usage example.
    /// </summary>
    public const string BasicUsageExample = "easyGroup easySparkplugDemo";
    #endregion
}
