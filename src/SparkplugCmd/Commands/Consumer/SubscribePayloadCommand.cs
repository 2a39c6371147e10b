using System;
using System.Linq;
using System.Reflection;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions.Internal;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.BaseLib.Timing;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;
using OpcLabs.BaseLib.Interaction;
using OpcLabs.BaseLib.Interaction.Extensions;

namespace SparkplugCmd.Commands.Consumer;

/// <summary>
/// Represents the 'subscribePayload' command.
/// </summary>
internal class SubscribePayloadCommand :
    ArgumentsActionCommand<SparkplugPayloadSubscriptionArguments>
{
    /// <summary>
    /// The basic usage example.
    /// </summary>
    public const string BasicUsageExample = "";

    /// <summary>
    /// The long name of this command.
    /// </summary>
    public const string LongCommandName = "subscribePayload";

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// <param name="application"></param>
    /// <param name="parentCommand"></param>
    public SubscribePayloadCommand(CommandLineApplication application, CommandBase parentCommand) :
        base(application.PassThroughNonNull(nameof(application)), parentCommand,
            outputDetailLevel: -1, () => new EasySparkplugPayloadSubscriptionArguments { DeliverCompleteDataSet = false})
    {
        application.Description = "Subscribe to payload notifications from an edge node or device";
    }

    /// <summary>
    /// Adds the command to the specified parent command.
    /// </summary>
    /// <param name="parentCommand"></param>
    public static void AddToParent(CommandBase parentCommand)
    {
        // Both the long name and the short alias "sp" select this command.
        parentCommand.AddCommand("subscribePayload|sp",
            application => new SubscribePayloadCommand(application, parentCommand));
    }

    /// <summary>
    /// Gets the usage examples for a command.
    /// </summary>
    public static string GetUsageExamples(string prefix)
    {
        Always.RequiresNotNull(prefix, nameof(prefix));
        // With prefix "sp ", the result lists "sp " and "sp easyGroup # # Static/#", each on its
        // own indented line after a leading newline.
        return
            "\n" +
            "  " + prefix + "\n" +
            "  " + prefix + "easyGroup # # Static/#" + "\n" +
            "";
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
    public override string DefaultEventName => nameof(IEasySparkplugNotificationEvents.PayloadNotification);

    public override object DefaultEventSender => Consumer;

    /// <summary>
    /// Gets a value indicating whether the command generates event output (true) or not (false).
    /// </summary>
    public override bool GeneratesEvents => true;

    /// <summary>
    /// Gets the user interface format.
    /// </summary>
    protected int Format
    {
        get
        {
            // The format is fixed at 1, so the blank separator line and the sorted metric data are
            // always written when the event output allows them.
            return 1;
        }
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    protected override bool ExecuteCommand()
    {
        ExecuteSubscribePayloadCommand(Consumer, CurrentArguments);
        return true;
    }

    /// <summary>
    /// Resets the command into its initial state.
    /// </summary>
    /// <param name="parentCommand"></param>
    protected override void Reset(CommandBase parentCommand)
    {
        base.Reset(parentCommand);

        // Subscription arguments.
        this.SubscriptionArguments(() => CurrentArguments);

        // Options.
        AddOption("--deliverCompleteDataset|-dcs <bool>",
            $"Deliver Complete Dataset (default {CurrentArguments.DeliverCompleteDataSet})",
            (application, option) => { CurrentArguments.DeliverCompleteDataSet = bool.Parse(option.ValueNotNull()); }
        );

        if (!IsInteractive)
            WaitCommand.AddToParent(this);
    }

    /// <summary>
    /// Starts subscribing.
    /// </summary>
    /// <param name="consumer"></param>
    /// <param name="payloadSubscriptionArguments"></param>
    /// <returns></returns>
    protected virtual int Subscribe(
        IEasySparkplugConsumer consumer, SparkplugPayloadSubscriptionArguments payloadSubscriptionArguments)
    {
        SubscribePrologMessage("Subscribing payload");

        int handle = consumer.SubscribePayload(payloadSubscriptionArguments,
            ConsumerOnPayloadNotification);

        GenericInteraction.Information(ServiceProvider, "Payload subscription handle: ", handle.ToString());
        return handle;
    }

    /// <summary>
    /// Unsubscribes the specified handle.
    /// </summary>
    /// <param name="consumer"></param>
    /// <param name="handle"></param>
    protected virtual void Unsubscribe(IEasySparkplugConsumer consumer, int handle)
    {
        lock (InteractionProvider)
        {
            GenericInteraction.Information(ServiceProvider,
                "Unsubscribing payload (subscription handle ", handle.ToString(), ")...");
        }
        consumer.UnsubscribePayload(handle);
    }

    protected internal virtual void SubscribeEpilog(long ticksSubscribed)
    {
    }
    protected internal virtual void SubscribeProlog()
    {
    }

    /// <summary>
    /// Handles the PayloadNotification event of the consumer.
    /// </summary>
    void ConsumerOnPayloadNotification(
        object sender, EasySparkplugPayloadNotificationEventArgs eventArgs)
    {
        // The whole notification is handled under the lock, so the separator, the event line and
        // its metric data stay together even when notifications arrive on several threads.
        lock (InteractionProvider)
        {
            // A blank line separates consecutive notifications when event output is allowed.
            if (Format >= 1 && IsEventOutputAllowed(false))
            {
                GenericInteraction.Information(ServiceProvider);
            }

            bool added = AddEvent(PayloadNotificationEventInfo, sender, eventArgs);
            // If the event was not added, its metric data is skipped as well, so no table is
            // written without its header event.
            if (!added)
                return;

            if (Format < 1)
                return;

            SparkplugPayload payload = eventArgs.Payload;
            // A notification may carry no payload; then only the event itself is output.
            if (payload is not null)
            {
                // Metrics are sorted by name so each update lists them in a stable order, whatever
                // order the dictionary yields.
                var metricData = payload.MetricDataDictionary.OrderBy(pair => pair.Key).ToList();
                OutputResult(metricData, "Metric data");
            }
        }
    }

    private static readonly EventInfo PayloadNotificationEventInfo =
        typeof(IEasySparkplugNotificationEvents).GetRequiredEvent(nameof(IEasySparkplugNotificationEvents.PayloadNotification));

    private void ExecuteSubscribePayloadCommand(
        IEasySparkplugConsumer consumer, SparkplugPayloadSubscriptionArguments payloadSubscriptionArguments)
    {
        // The start time is taken before the prolog, so the elapsed time given to the epilog
        // includes the prolog, the whole subscription and the unsubscribe.
        var ticksStartSubscribe = SystemTiming.Instance.GetTickCount64();
        SubscribeProlog();

        ExecuteSynchronously(
            () => Subscribe(consumer, payloadSubscriptionArguments),
            handle => { Unsubscribe(consumer, handle); }
        );

        // GetTickCount64 is a 64-bit tick count, so this difference does not wrap during long
        // runs.
        var ticksSubscribed = SystemTiming.Instance.GetTickCount64() - ticksStartSubscribe;
        SubscribeEpilog(ticksSubscribed);

    }
}
