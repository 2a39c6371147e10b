using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using McMaster.Extensions.CommandLineUtils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using OpcLabs.BaseLib.Collections.Generic.Internal;
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.BaseLib.Console;
using OpcLabs.BaseLib.Deployment.Application;
using OpcLabs.BaseLib.Diagnostics;
using OpcLabs.BaseLib.Diagnostics.Managed;
using OpcLabs.BaseLib.Extensions.Configuration;
using OpcLabs.BaseLib.Extensions.Hosting;
using OpcLabs.BaseLib.Extensions.Internal;
using OpcLabs.CommandLine;
using OpcLabs.CommandLine.Commands.Application;
using OpcLabs.Telemetry;
using SparkplugCmd.Commands;

namespace SparkplugCmd;

internal static class Program
{
    private static IHostBuilder Configure(this IHostBuilder hostBuilder, ITraceRecordingControl traceRecordingControl)
    {
        return hostBuilder
            .ConfigureAppConfiguration(builder =>
            {
                // The host builder's command-line source is removed, so arguments are parsed only
                // by the command application and never become configuration keys.
                builder.RemoveCommandLine();
            })
            .ConfigureIniConfiguration(false)
            .ConfigureXmlConfiguration(false)
            .ConfigureConfigurationInRoamingUserStoreForApplication(false)
            .ConfigureServices(collection =>
            {
                // The trace recorder is registered only when the named listener exists and
                // implements the interface; otherwise the service is absent.
                if (traceRecordingControl != null)
                    collection.AddSingleton(traceRecordingControl);
            });
    }

    private static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args);
    }

    public static int Main(string[] args)
    {
        Always.RequiresNotNull(args);

        LicensingManagement.Instance.RegisterManagedResourceWithExistenceCheck("EasySparkplug", "Multipurpose",
            Assembly.GetExecutingAssembly(), "*.Key-*-*-1015*-*.*");

        if (ApplicationDeploymentUtilities.PortableIsNetworkDeployed)
        {
            // The key is compared case-insensitively, so ".SparkplugCmd" matches too; "%1" is the
            // opened file and "%*" the remaining arguments.
            var classicCommands = new Dictionary<string, string>(CaseInsensitiveInvariantCultureEqualityComparer.Default)
            {
                {".sparkplugcmd", "!execute \"%1\" %*"}
            };
            // Deployed launches replace the process arguments entirely, with "--interactive" as
            // the setup argument.
            args = AppDomain.CurrentDomain.GetSetupCommandArguments("--interactive", classicCommands);
        }

        ConsoleUtilities.SafeSetOutputEncoding(Encoding.UTF8);

        var traceRecordingControl = TraceSourceManager.Instance.ProtectedGetTraceSource("$ImplicitListeners").Listeners["$List"] as ITraceRecordingControl;

        // The shared static host gets the same configuration as the per-run host built below, so
        // both see the same sources and trace recorder.
        Configure(StaticHost.GetHostBuilder(), traceRecordingControl);

        // The saved setting is applied before the change handler is attached, so this initial
        // assignment is not written back.
        TelemetryManagement.Instance.EnableUsageSegment = Properties.Settings.Default.AllowTelemetry;
        TelemetryManagement.Instance.EnableUsageSegmentChanged += (sender, _) =>
        {
            // Any later toggle is persisted at once, so the choice survives restarts.
            Properties.Settings.Default.AllowTelemetry = ((TelemetryManagement)sender).EnableUsageSegment;
            Properties.Settings.Default.Save();
        };
        
        // The telemetry session wraps host construction and command execution, and is disposed
        // after the exit status is computed.
        using (TelemetryManagement.Instance.Run())
        {
            using var host = Configure(CreateHostBuilder(args), traceRecordingControl).Build();
            var application = CommandLineApplicationUtilities.CreateCommon("SparkplugCmd");
            var rootCommand = new RootCommand(application, host.Services, moreLevels: 5);
            return application.Main(rootCommand, args);
        }
    }
}
