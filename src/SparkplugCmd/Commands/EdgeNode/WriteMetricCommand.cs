using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;
namespace SparkplugCmd.Commands.EdgeNode;
/// <summary>
/// "Write Metric" command.
/// </summary>
internal class WriteMetricCommand : ArgumentsActionCommand<SparkplugMetricPublicationArguments>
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
    public WriteMetricCommand(CommandLineApplication application, CommandBase parentCommand)
        : base(Check.PassThroughNonNull(application), parentCommand, argumentSetIndex: -1, () => new())
    {
        // The application object is passed through a non-null check in the base call, so by the
        // time this line runs it is known not to be null.
        application.Description = "Writes data to a metric";
    }

    /// <summary>
    /// Factory method that creates a new instance of <see cref="WriteMetricCommand"/> and adds it to the parent command.
    /// </summary>
    /// <param name="parentCommand"> Parent command. </param>
    /// <remarks>
    /// This is usually the only method that client code uses directly,
    /// i.e. creation of an instance of this command is a side effect of calling this method.
    /// The constructor should be used rather than this method only in cases where the commands are created dynamically (using reflection).
    /// </remarks>
    public static void AddToParent(CommandBase parentCommand)
    {
        // "writeMetric|wm" registers a long and a short name for the same command. The factory
        // lambda captures parentCommand, so the new command is always parented to the command it
        // was registered on.
        parentCommand.AddCommand("writeMetric|wm", app => new WriteMetricCommand(app, parentCommand));
    }
    #endregion

    #region Non-Command Methods
    /// <summary>
    /// Producer object of the parent <see cref="EdgeNodeCommand"/>.
    /// </summary>
    public ISparkplugProducer Producer => (ISparkplugProducer)((TargetObjectCommand)ParentCommand).Target;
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
        // CurrentArguments holds whatever the argument handlers in Reset stored during parsing.
        // The producer receives the metric name and metric data exactly as they were set there.
        ExecuteWriteMetricCommand(Producer, CurrentArguments);
        // A failed write is handled inside TryOperation and does not stop later pending actions,
        // because this method always returns true.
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
        // The base reset runs first so that the base structure is in place before this command
        // adds its own arguments and examples.
        base.Reset(parentCommand);

        // Arguments
        AddArgument("metricName", "Metric Name",
            (_, _) => CurrentArguments.MetricName = "#",
            (_, argument) => CurrentArguments.MetricName = argument.ValueNotNull());

        // The value text is evaluated into an object, so a typed literal such as "[Int32]3141" in
        // the usage example becomes the metric value rather than a plain string. This argument
        // follows metricName, so the value can only be given after the name.
        AddArgument(StockParameters.TypedValue(this).Name, "Value to be written",
            (_, argument) => CurrentArguments.MetricData.Value = EvaluateObject(argument.ValueNotNull()));

        // Examples
        AddUsageExample(BasicUsageExample);
    }
    #endregion

    #region Command-Specific Auxiliary Methods
    /// <summary>
    /// Executes "Write Metric" command.
    /// </summary>
    /// <param name="producer"> Producer to use. </param>
    /// <param name="metricPublicationArguments"> Metric publication arguments to use. </param>
    private void ExecuteWriteMetricCommand(ISparkplugProducer producer, SparkplugMetricPublicationArguments metricPublicationArguments)
    {
        // The write is wrapped in TryOperation with a progress message, so any failure is reported
        // through the command's operation handling instead of escaping from ExecuteCommand.
        TryOperation("Writing metric...", () =>
            producer.WriteMetric(metricPublicationArguments.MetricName, metricPublicationArguments.MetricData));
    }
    #endregion

    #region Data Members
    /// <summary>
    /// Basic usage example.
    /// </summary>
    public const string BasicUsageExample = "Static/Int32Value [Int32]3141";
    #endregion
}
