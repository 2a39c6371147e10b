using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.EasySparkplug;

namespace SparkplugCmd.Commands.EdgeNode;

internal class DeviceCommand : TargetObjectCommand<SparkplugDevice>
{
    public DeviceCommand(CommandLineApplication application, CommandBase parentCommand) :
        base(Check.PassThroughNonNull(application), CreateDevice, parentCommand)
    {
        application.Description = "Operations on a Sparkplug Device";
    }
    
    public static void AddToParent(CommandBase parentCommand)
    {
        parentCommand.AddCommand("device|d",
            app => new DeviceCommand(app, parentCommand));
    }

    /// <summary>
    /// The device is only assigned once "deviceName" has been parsed; before that it is null
    /// despite the annotation.
    /// </summary>
    private SparkplugDevice _device = null!;

    /// <summary>
    /// This is a factory for the base class that returns the device resolved from the argument
    /// instead of creating one.
    /// </summary>
    private static SparkplugDevice CreateDevice(CommandBase command)
    {
        return ((DeviceCommand)command)._device;
    }

    protected override void Reset(CommandBase parentCommand)
    {
        base.Reset(parentCommand);
        
        AddArgument("deviceName", "Device name",
                (_, _) => { },
                (_, argument) => { _device = ((EdgeNodeCommand)parentCommand).Target.GetDevice(argument.ValueNotNull()); }
            );
        ReadMetricCommand.AddToParent(this);
        WriteMetricCommand.AddToParent(this);
        AddUsageExample("data");
    }
}
