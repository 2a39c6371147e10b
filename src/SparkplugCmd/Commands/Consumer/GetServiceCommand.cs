using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
namespace SparkplugCmd.Commands.Consumer;
/// <summary>
/// "GetService" command.
/// </summary>
internal class GetServiceCommand : CommonCommand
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
    public GetServiceCommand(CommandLineApplication application, CommandBase parentCommand)
        : base(Always.PassThroughNonNull(application), parentCommand, Always.PassThroughNonNull(parentCommand).ServiceProvider)
    {
        // This command has no action of its own. It only groups service-related sub-commands, and
        // it shares the parent's service provider, which the base call passes on.
        application.Description = "Get specified service, for further operations";
    }

    /// <summary>
    /// Factory method that creates a new instance of <see cref="GetServiceCommand"/> and adds it to the parent command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// This is usually the only method that client code uses directly,
    /// i.e. creation of an instance of this command is a side effect of calling this method.
    /// The constructor should be used rather than this method only in cases where the commands are created dynamically (using reflection).
    /// </remarks>
    public static void AddToParent(CommandBase parentCommand)
    {
        // This registers the command as "getService" with the short alias "gs".
        parentCommand.AddCommand("getService|gs", app => new GetServiceCommand(app, parentCommand));
    }
    #endregion

    #region Command-Specific Methods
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
        // The base reset must run before any sub-commands are attached.
        base.Reset(parentCommand);

        // The license info provider is currently the only service sub-command available under this
        // command.
        LicenseInfoProviderCommand.AddToParent(this);
    }
    #endregion
}
