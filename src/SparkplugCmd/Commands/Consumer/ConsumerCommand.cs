using System.ComponentModel;
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensibility.Internal;
using OpcLabs.BaseLib.Extensions;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.CommandLine.Commands.Plugins;
using OpcLabs.EasySparkplug;
namespace SparkplugCmd.Commands.Consumer;
/// <summary>
/// "Consumer" command.
/// </summary>
internal class ConsumerCommand : TargetObjectCommand<EasySparkplugConsumer>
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
    public ConsumerCommand(CommandLineApplication application, CommandBase parentCommand)
        : base(Check.PassThroughNonNull(application), command => CreateConsumer(command.ServiceProvider.GetRequiredServiceNonNull<IConfiguration>()), parentCommand)
    {
        // The consumer is created lazily through the factory lambda in the base call, using
        // IConfiguration resolved from the command's service provider. A missing configuration
        // service fails at that resolution, not here.
        application.Description = "Perform Sparkplug consumer operations";
    }

    /// <summary>
    /// Factory method that creates a new instance of <see cref="ConsumerCommand"/> and adds it to the parent command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// This is usually the only method that client code uses directly,
    /// i.e. creation of an instance of this command is a side effect of calling this method.
    /// The constructor should be used rather than this method only in cases where the commands are created dynamically (using reflection).
    /// </remarks>
    public static void AddToParent(CommandBase parentCommand)
    {
        // This registers the "consumer" command with the short alias "c". LongCommandName must
        // stay in step with the long name given here.
        parentCommand.AddCommand("consumer|c", app => new ConsumerCommand(app, parentCommand));
    }

    /// <summary>
    /// Creates an instance of Sparkplug consumer.
    /// </summary>
    /// <param name="configuration"> Configuration. </param>
    /// <returns> The new instance. </returns>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    private static EasySparkplugConsumer CreateConsumer(IConfiguration configuration)
    {
        // The whole configuration is handed to the consumer constructor. Settings given on the
        // command line are applied afterwards to Target.ImplicitHostDescriptor by the handlers in
        // Reset.
        return new(configuration);
    }
    #endregion

    #region Non-Command Methods
    /// <summary>
    /// Gets the usage examples.
    /// </summary>
    /// <param name="prefix"> The prefix. </param>
    /// <returns> The usage examples. </returns>
    protected override string MakeUsageExamples(string prefix)
    {
        // prefix is checked before use because it is interpolated into the sub-command examples
        // below.
        Always.RequiresNotNull(prefix);

        // The base examples are extended with the subscribePayload examples. Each of those is
        // prefixed with this command's prefix followed by "subscribePayload ", so they display as
        // full command lines.
        return base.MakeUsageExamples(prefix) + $"\nUsage examples:\n{SubscribePayloadCommand.GetUsageExamples($"{prefix}subscribePayload ")}";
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
        // The base reset must run first; the argument and option handlers below write into Target,
        // which the base class provides.
        base.Reset(parentCommand);

        // Arguments
        AddArgument("resourceDescriptor", $"Sparkplug broker descriptor (default {EasySparkplugConsumerCore.DefaultImplicitHostDescriptor.ConnectionDescriptor.BrokerDescriptor})",
            (_, argument) => Target.ImplicitHostDescriptor.ConnectionDescriptor.BrokerDescriptor = new SparkplugBrokerDescriptor(argument.ValueNotNull()));

        // Sparkplug-version specific arguments.
        var sparkplugVersionSyntax = AddParameter("sparkplugVersion", EnumUtilities.NameChoiceSyntaxString(typeof(SparkplugVersions)));

        // Options
        AddOption("--clientId|-ci <string>", "Client ID",
            (_, option) => Target.ImplicitHostDescriptor.ConnectionDescriptor.ClientId = option.ValueNotNull());

        // The handler replaces only HostId and leaves the rest of the implicit host descriptor as
        // it was.
        AddOption("--hostId|-hi <string>", "Host ID",
            (_, option) => Target.ImplicitHostDescriptor.HostId = option.ValueNotNull());

        // The option value is parsed as a SparkplugVersions name. The default named in the help
        // text is only displayed here; nothing in this handler sets it.
        AddOption($"--sparkplugVersion|-sv {sparkplugVersionSyntax}", $"Sparkplug version (default {SparkplugVersions.Version4_0})",
            (_, option) => Target.ImplicitHostDescriptor.SparkplugVersion = ParseEnum<SparkplugVersions>(option.ValueNotNull()));

        // Sub-commands
        PluginsCommand.AddToParent(this, _ => Target.GetService<IPluginManagement>());
        // Sub-commands are registered in the order listed. Each one reaches this command's Target
        // through ParentCommand, so they must stay children of a ConsumerCommand.
        EdgeNodeRebirthCommand.AddToParent(this);
        GetServiceCommand.AddToParent(this);
        PublishMetricCommand.AddToParent(this);
        SubscribeMetricCommand.AddToParent(this);
        SubscribePayloadCommand.AddToParent(this);
    }
    #endregion

    #region Data Members
    /// <summary>
    /// Long name of the command.
    /// </summary>
    public const string LongCommandName = "consumer";
    #endregion
}
