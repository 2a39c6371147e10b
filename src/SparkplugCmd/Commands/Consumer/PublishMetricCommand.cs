using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;
namespace SparkplugCmd.Commands.Consumer;
/// <summary>
/// "Publish Metric" command.
/// </summary>
internal class PublishMetricCommand : ArgumentsActionCommand<SparkplugMetricPublicationArguments>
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
    public PublishMetricCommand(CommandLineApplication application, CommandBase parentCommand)
        : base(Check.PassThroughNonNull(application), parentCommand, argumentSetIndex : -1, () => new())
    {
        // The description says "command metric" because this command sends a value to an edge node
        // or device, rather than publishing the consumer's own data.
        application.Description = "Publish a command metric to an edge node or device";
    }

    /// <summary>
    /// Factory method that creates a new instance of <see cref="PublishMetricCommand"/> and adds it to the parent command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// This is usually the only method that client code uses directly,
    /// i.e. creation of an instance of this command is a side effect of calling this method.
    /// The constructor should be used rather than this method only in cases where the commands are created dynamically (using reflection).
    /// </remarks>
    public static void AddToParent(CommandBase parentCommand)
    {
        // This registers the command as "publishMetric" with the short alias "pm". The Consumer
        // property requires the parent to be a ConsumerCommand.
        parentCommand.AddCommand("publishMetric|pm", app => new PublishMetricCommand(app, parentCommand));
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
        // The whole argument set is passed to the consumer, including the component type, device
        // ID, data type and identification mode.
        ExecutePublishMetricCommand(Consumer, CurrentArguments);
        // Returning true lets later pending actions run even when publishing fails inside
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
        // The base reset must run first. After it, the order of the AddArgument calls below sets
        // the order of the positional arguments.
        base.Reset(parentCommand);

        // Arguments
        AddArgument("metricName", "Metric Name",
            (_, _) => CurrentArguments.MetricName = "#",
            (_, argument) => CurrentArguments.MetricName = argument.ValueNotNull());

        // The value text is evaluated into a typed object, for example "[Int32]3141".
        AddArgument(StockParameters.TypedValue(this).Name, "Value to be written",
            (_, argument) => CurrentArguments.MetricData.Value = EvaluateObject(argument.ValueNotNull()));

        // The shared group and edge node ID arguments come after the name and the value, matching
        // the usage example "Static/Int32Value [Int32]3141 easyGroup easySparkplugDemo data".
        SparkplugCommandParts.Arguments(this, () => CurrentArguments, false, false);

        // deviceId is the last positional argument. Giving it switches the target from the edge
        // node to a device; omitting it leaves the component type as the argument set created it.
        AddArgument("deviceId", "Device ID",
            (_, argument) =>
            {
                // The component type is set together with the device ID, so a device ID is never
                // sent while the component type still refers to the edge node.
                CurrentArguments.ComponentType = SparkplugComponentTypes.Device;
                CurrentArguments.DeviceId = argument.ValueNotNull();
            });

        // Metric-specific options.
        var dataTypeSyntax = AddParameter("sparkplugDataType", EnumUtilities.NameChoiceSyntaxString(typeof(SparkplugDataType)));
        // The default shown in the help text is read from CurrentArguments at reset time, so it
        // reflects the freshly created argument set.
        AddOption($"--dataType|-dt {dataTypeSyntax}", $"Data type (default {CurrentArguments.MetricData.DataType})", CommandOptionType.SingleValue,
            (_, option) => CurrentArguments.MetricData.DataType = ParseEnum<SparkplugDataType>(option.ValueNotNull()));

        // Options
        var metricIdentificationModeSyntax = AddParameter("sparkplugMetricIdentificationMode", EnumUtilities.NameChoiceSyntaxString(typeof(SparkplugMetricIdentificationMode)));
        // Like the data type option, this help text shows the current default value of the
        // argument set at reset time.
        AddOption($"--metricIdentificationMode|-mim {metricIdentificationModeSyntax}", $"Metric identification mode (default {CurrentArguments.MetricIdentificationMode})", CommandOptionType.SingleValue,
            (_, option) => CurrentArguments.MetricIdentificationMode = ParseEnum<SparkplugMetricIdentificationMode>(option.ValueNotNull()));

        // Usage examples
        AddUsageExample(BasicUsageExample);
    }
    #endregion

    #region Command-Specific Auxiliary Methods
    /// <summary>
    /// Executes "Publish Metric" command.
    /// </summary>
    /// <param name="consumer"> Consumer to use. </param>
    /// <param name="metricPublicationArguments"> Metric publication arguments to use. </param>
    private void ExecutePublishMetricCommand(IEasySparkplugConsumer consumer, SparkplugMetricPublicationArguments metricPublicationArguments)
    {
        // The publish is wrapped in TryOperation so that any failure is reported with the
        // "Publishing metric..." message instead of escaping from ExecuteCommand.
        TryOperation("Publishing metric...", () =>
            consumer.PublishMetric(metricPublicationArguments));
    }
    #endregion

    #region Data Members
    /// <summary>
    /// Basic usage example.
    /// </summary>
    public const string BasicUsageExample = "Static/Int32Value [Int32]3141 easyGroup easySparkplugDemo data";
    #endregion
}
