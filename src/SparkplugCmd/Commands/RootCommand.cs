using System;
using McMaster.Extensions.CommandLineUtils;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Extensions.Hosting;
using OpcLabs.BaseLib.Interaction;
using OpcLabs.BaseLib.Interaction.Extensions;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands;
using OpcLabs.CommandLine.Commands.Application;

namespace SparkplugCmd.Commands;

internal class RootCommand : CommonRootCommand
{
    public RootCommand(CommandLineApplication application, IServiceProvider serviceProvider, int moreLevels) :
        base(Check.PassThroughNonNull(application), null, Always.PassThroughNonNull(serviceProvider), moreLevels: moreLevels)
    {
    }

    /// <summary>
    /// In non-interactive mode an extra line for "-i" is included; interactively it collapses to an
    /// empty line.
    /// </summary>
    public string UsageExamples => $"""

                                    Obtain help for the application:			{UsagePrefix}-?
                                    Obtain help for the edgeNode command:			{UsagePrefix}edgeNode -?
                                    Obtain help for the consumer subscribePayload command:	{UsagePrefix}consumer subscribePayload -?
                                    {(IsInteractive ? "" : $"Run the application interactively:\t\t{UsagePrefix}-i\n")}
                                    Run a Sparkplug Edge node:	{UsagePrefix}edgeNode start
                                    Subscribe to Sparkplug data:	{UsagePrefix}consumer subscribePayload

                                    """;

    /// <summary>
    /// This holds the "--applicationSetup" value, or null when the option is absent.
    /// </summary>
    private bool? _applicationSetup;
    /// <summary>
    /// The setup decision is cached, so it is evaluated only on the first interactive command after
    /// a reset.
    /// </summary>
    private bool? _needsSetup;
    public override int RunInteractiveCommand(CommonCommandBase interactiveCommand)
    {
        Always.RequiresNotNull(interactiveCommand);

        bool needsSetup = false;
        // Running "setup" itself never triggers an automatic setup first.
        if (interactiveCommand is not SetupCommand)
        {
            // An explicit "--applicationSetup" wins; without it, setup is needed only when no
            // application configuration file is present.
            _needsSetup ??= _applicationSetup ?? !ApplicationInstance.Running.AppConfigurationPresent();
            if (_needsSetup!.Value)
            {
                // The flag is cleared before setup runs, so setup is offered at most once, even if
                // it fails or the user skips it.
                _needsSetup = false;
                needsSetup = true;
            }
        }

        if (needsSetup)
        {
            var setupCommand = new SetupCommand(Application, this);
            setupCommand.RunInteractively();
        }

        return base.RunInteractiveCommand(interactiveCommand);
    }

    protected override bool IncludeInteropServicesCommand => false;
    
    protected override void Evaluate()
    {
        if (ShouldRunInteractively)
        {
            // The larger minimum window is requested only in interactive mode, before the base
            // class evaluates it.
            MinimumWindowHeight = 50;
            MinimumWindowWidth = 198;
        }
        
        base.Evaluate();
    }

    protected override string MakeExtendedHelpText()
    {
        return $"""
                For example, you may use "SparkplugCmd consumer subscribePayload --help".
                Use 'SparkplugCmd @<file>' to read arguments from a response file.
                {base.MakeExtendedHelpText()}
                """;
    }

    protected override string MakeUsageExamples(string prefix)
    {
        Always.RequiresNotNull(prefix);

        return
            base.MakeUsageExamples(prefix) + UsageExamples +
            """

            Individual commands have their own options and arguments, and possibly subcommands.
            Invoke the application without any arguments in order to see basic usage examples.

            """;
    }

    /// <summary>
    /// Subcommands are re-registered on every reset, after the base class has rebuilt its own
    /// options.
    /// </summary>
    protected override void Reset(CommandBase parentCommand)
    {
        base.Reset(parentCommand);

        AddOption("--applicationSetup|-as <bool>",
            "Specify whether the application setup should be run first (before interactive commands)",
            CommandOptionType.SingleValue,
            (_, _) => { _applicationSetup = null; },
            (_, option) => { _applicationSetup = bool.Parse(option.ValueNotNull()); }
        );
        
        ApplicationCommand.AddToParent(this);
        Commands.Consumer.ConsumerCommand.AddToParent(this);
        EdgeNode.EdgeNodeCommand.AddToParent(this);
    }

    protected override int RunCommand()
    {
        GenericInteraction.Information(ServiceProvider);
        GenericInteraction.Information(ServiceProvider, "Usage examples");
        GenericInteraction.Information(ServiceProvider, UsageExamples);

        return 0;
    }
}
