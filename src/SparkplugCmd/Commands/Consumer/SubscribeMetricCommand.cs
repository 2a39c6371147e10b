using System;
using System.Reflection;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions.Internal;
using OpcLabs.BaseLib.Interaction.Extensions;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;

namespace SparkplugCmd.Commands.Consumer;

/// <summary>
/// Represents the 'subscribeMetric' command.
/// </summary>
internal class SubscribeMetricCommand :
    ArgumentsActionCommand<SparkplugMetricSubscriptionArguments>
{
    /// <summary>
    /// The basic usage example.
    /// </summary>
    public const string BasicUsageExample = "";

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="parentCommand"></param>
    public SubscribeMetricCommand(CommandLineApplication application, CommandBase parentCommand) :
        base(application.PassThroughNonNull(nameof(application)), parentCommand,
            outputDetailLevel: -1, () => new EasySparkplugMetricSubscriptionArguments())
    {
        application.Description = "Subscribe to metric notifications from an edge node or device";
    }

    /// <summary>
    /// Adds the command to the specified parent command.
    /// </summary>
    /// <param name="parentCommand"></param>
    public static void AddToParent(CommandBase parentCommand)
    {
        parentCommand.AddCommand("subscribeMetric|sm",
            application => new SubscribeMetricCommand(application, parentCommand));
    }

    /// <summary>
    /// Gets the <see cref="IEasySparkplugConsumer"/> object.
    /// </summary>
    public IEasySparkplugConsumer Consumer => ((ConsumerCommand)ParentCommand).Target;

    /// <summary>
    /// Gets the type, the event of which is the default event of this command.
    /// </summary>
    public override Type DefaultEventDeclaringType => typeof(IEasySparkplugNotificationEvents);

    /// <inheritdoc />
    public override string DefaultEventName => nameof(IEasySparkplugNotificationEvents.MetricNotification);

    public override object DefaultEventSender => Consumer;

    /// <summary>
    /// Gets a value indicating whether the command generates event output (true) or not (false).
    /// </summary>
    public override bool GeneratesEvents => true;

    /// <summary>
    /// Executes the command.
    /// </summary>
    protected override bool ExecuteCommand()
    {
        ExecuteSubscribeMetricCommand(Consumer, CurrentArguments);
        return true;
    }

    /// <summary>
    /// Resets the command into its initial state.
    /// </summary>
    /// <param name="parentCommand"></param>
    protected override void Reset(CommandBase parentCommand)
    {
        // The base reset runs first so that options added below go onto a freshly initialized
        // command.
        base.Reset(parentCommand);

        // Subscription arguments.
        this.SubscriptionArguments(() => CurrentArguments);

        // One parameter object is shared by both filter options, so both show the same list of
        // BooleanFilter names.
        CommandParameter booleanFilterSyntaxParameter =
            AddParameter("booleanFilter", EnumUtilities.NameChoiceSyntaxString(typeof(BooleanFilter)));

        // If the option is present without a value, the filter becomes DontCare; with a value, the
        // text must parse as a BooleanFilter name.
        AddOption("--historicalFilter|-hf " + booleanFilterSyntaxParameter,
            $"Historical Filter (default {CurrentArguments.HistoricalFilter})", CommandOptionType.SingleValue,
            (s, option) => { CurrentArguments.HistoricalFilter = BooleanFilter.DontCare; },
            (s, option) => { CurrentArguments.HistoricalFilter = ParseEnum<BooleanFilter>(option.ValueNotNull()); }
        );

        AddOption("--transientFilter|-tf " + booleanFilterSyntaxParameter,
            $"Transient Filter (default {CurrentArguments.TransientFilter})", CommandOptionType.SingleValue,
            (s, option) => { CurrentArguments.TransientFilter = BooleanFilter.DontCare; },
            (s, option) => { CurrentArguments.TransientFilter = ParseEnum<BooleanFilter>(option.ValueNotNull()); }
        );

        AddUsageExample(BasicUsageExample);

        // The wait subcommand is offered only outside interactive mode, where a subscription has
        // to be kept alive until the tool stops.
        if (!IsInteractive)
            WaitCommand.AddToParent(this);
    }

    /// <summary>
    /// Starts subscribing.
    /// </summary>
    /// <param name="consumer"></param>
    /// <param name="metricSubscriptionArguments"></param>
    /// <returns></returns>
    protected virtual int Subscribe(
        IEasySparkplugConsumer consumer, SparkplugMetricSubscriptionArguments metricSubscriptionArguments)
    {
        SubscribePrologMessage("Subscribing metric");

        int handle = consumer.SubscribeMetric(metricSubscriptionArguments,
            ConsumerOnMetricNotification);

        GenericInteraction.Information(ServiceProvider, "Metric subscription handle: ", handle.ToString());
        return handle;
    }

    /// <summary>
    /// Unsubscribes the specified handle.
    /// </summary>
    /// <param name="consumer"></param>
    /// <param name="handle"></param>
    /// <returns></returns>
    protected virtual void Unsubscribe(IEasySparkplugConsumer consumer, int handle)
    {
        // The lock keeps this message from interleaving with notification output written from
        // other threads.
        lock (InteractionProvider)
        {
            GenericInteraction.Information(ServiceProvider,
                "Unsubscribing metric (subscription handle ", handle.ToString(), ")...");
        }
        // Unsubscribing happens outside the lock, so notifications that are still arriving can
        // take the lock and finish while the subscription is being removed.
        consumer.UnsubscribeMetric(handle);
    }

    /// <summary>
    /// The event metadata is resolved once per type and reused for every notification, so no
    /// reflection lookup happens per event.
    /// </summary>
    private static readonly EventInfo MetricNotificationEventInfo =
        typeof(IEasySparkplugNotificationEvents).GetRequiredEvent(nameof(IEasySparkplugNotificationEvents.MetricNotification));

    void ConsumerOnMetricNotification(object sender, EasySparkplugMetricNotificationEventArgs eventArgs)
    {
        // Each notification is handed to the shared event output, which decides whether and how it
        // is shown.
        AddEvent(MetricNotificationEventInfo, sender, eventArgs);
    }

    private void ExecuteSubscribeMetricCommand(IEasySparkplugConsumer consumer,
        SparkplugMetricSubscriptionArguments metricSubscriptionArguments)
    {
        // The handle returned by Subscribe is passed to the cleanup delegate, so exactly the
        // subscription created here gets removed.
        ExecuteSynchronously(
            () => Subscribe(consumer, metricSubscriptionArguments),
            handle => { Unsubscribe(consumer, handle); }
        );
    }
}
