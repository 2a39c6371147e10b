using System;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;
using OpcLabs.EasySparkplug.OperationModel;

namespace SparkplugCmd.Commands;

internal static class SparkplugCommandParts
{
    public static void Arguments(CommandBase command, Func<SparkplugArguments> getArguments, bool includeDeviceId,
        bool includeMetricName)
    {
        // The help text calls "getArguments()" while the command is being defined, so the default
        // shown is whatever value the object holds at that moment.
        command.AddArgument("groupId", $"Group ID (default {getArguments().GroupId})",
            (_, _) => getArguments().GroupId = "#",
            (_, argument) => getArguments().GroupId = argument.ValueNotNull()
        );
        command.AddArgument("edgeNodeId", $"Edge Node ID (default {getArguments().EdgeNodeId})",
            (_, _) => getArguments().EdgeNodeId = "#",
            (_, argument) => getArguments().EdgeNodeId = argument.ValueNotNull()
        );
        // Device and metric arguments are positional after the edge node ID, so leaving one out
        // also changes which position "metricName" takes.
        if (includeDeviceId)
            command.AddArgument("deviceId", $"Device ID (default {getArguments().DeviceId})",
                (_, _) => getArguments().DeviceId = "#",
                (_, argument) => getArguments().DeviceId = argument.ValueNotNull()
            );
        if (includeMetricName)
            command.AddArgument("metricName", $"Metric Name (default {getArguments().MetricName})",
                (_, _) => getArguments().MetricName = "#",
                (_, argument) => getArguments().MetricName = argument.ValueNotNull()
            );
    }

    public static void SubscriptionArguments(this CommandBase command, Func<SparkplugSubscriptionArguments> getSubscriptionArguments)
    {
        Arguments(command, getSubscriptionArguments, true, true);
        var sparkplugComponentTypesParameter =
            command.AddParameter("sparkplugComponentTypes",
                EnumUtilities.NameChoiceSyntaxString(typeof(SparkplugComponentTypes)));
        // This option has no absent-value handler, so an earlier interactive value is kept when
        // the option is left out.
        command.AddOption("--allowUnknownMetrics|-aum <bool>",
            $"Allow Unknown Metrics (default {getSubscriptionArguments().AllowUnknownMetrics})",
            (_, option) =>
            {
                getSubscriptionArguments().AllowUnknownMetrics = bool.Parse(option.ValueNotNull());
            }
        );
        command.AddOption($"--componentTypes|-ct {sparkplugComponentTypesParameter}",
            $"Component Types (default {getSubscriptionArguments().ComponentTypes})",
            CommandOptionType.SingleValue,
            (_, _) =>
            {
                // Without "--componentTypes", both primary application status and payload are
                // subscribed.
                getSubscriptionArguments().ComponentTypes =
                    SparkplugComponentTypes.PrimaryApplicationStatus | SparkplugComponentTypes.Payload;
            },
            (_, option) =>
            {
                // The text must name members of "SparkplugComponentTypes", using the syntax from
                // "NameChoiceSyntaxString".
                getSubscriptionArguments().ComponentTypes = command.ParseEnum<SparkplugComponentTypes>(option.ValueNotNull());
            }
        );
    }
}
