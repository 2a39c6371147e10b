// Stand-in for the vendor's base library (checks, extensions, hosting, licensing, tracing, interaction) and its telemetry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace OpcLabs.BaseLib
{
    public enum BooleanFilter { DontCare, False, True }
}

namespace OpcLabs.BaseLib.Diagnostics
{
    public static class Check
    {
        public static T PassThroughNonNull<T>(T value, string name = null) where T : class => Always.PassThroughNonNull(value, name);
    }

    public static class Always
    {
        public static void RequiresNotNull(object value, string name = null)
        {
            if (value is null) throw new ArgumentNullException(name);
        }

        public static T PassThroughNonNull<T>(this T value, string name = null) where T : class => value ?? throw new ArgumentNullException(name);
    }

    public interface ITraceRecordingControl { }
}

namespace OpcLabs.BaseLib.Diagnostics.Managed
{
    public class TraceSourceManager
    {
        public static TraceSourceManager Instance { get; } = new();
        private readonly Dictionary<string, TraceSource> _sources = new();

        public TraceSource ProtectedGetTraceSource(string name)
        {
            lock (_sources)
                return _sources.TryGetValue(name, out var source) ? source : _sources[name] = new TraceSource(name);
        }
    }
}

namespace OpcLabs.BaseLib.Collections.Generic.Extensions
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }
}

namespace OpcLabs.BaseLib.Collections.Generic.Internal
{
    public class CaseInsensitiveInvariantCultureEqualityComparer
    {
        public static IEqualityComparer<string> Default => StringComparer.InvariantCultureIgnoreCase;
    }
}

namespace OpcLabs.BaseLib.ComponentModel
{
    public class LicensingManagement
    {
        public static LicensingManagement Instance { get; } = new();
        private readonly Dictionary<string, List<string>> _licenses = new();

        public void RegisterManagedResourceWithExistenceCheck(string component, string license, Assembly assembly, string pattern)
        {
            var regex = new System.Text.RegularExpressions.Regex(
                "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            if (!_licenses.TryGetValue(component, out var list)) _licenses[component] = list = new List<string>();
            foreach (var name in assembly.GetManifestResourceNames().Where(n => regex.IsMatch(n)))
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
                if (reader.ReadToEnd().Length > 0) list.Add($"{license} (from resource {name})");
            }
        }

        public IEnumerable<string> GetLicenseInformation() => _licenses.Select(pair => pair.Value.Count == 0
            ? $"{pair.Key}: no license is registered; the component runs unlicensed"
            : $"{pair.Key}: {string.Join(", ", pair.Value)}");
    }
}

namespace OpcLabs.BaseLib.Console
{
    public static class ConsoleUtilities
    {
        public static void SafeSetOutputEncoding(Encoding encoding)
        {
            try { System.Console.OutputEncoding = encoding; } catch (IOException) { }
        }
    }
}

namespace OpcLabs.BaseLib.Deployment.Application
{
    public static class ApplicationDeploymentUtilities
    {
        public static bool PortableIsNetworkDeployed => false;

        public static string[] GetSetupCommandArguments(this AppDomain domain, string setupArgument, IDictionary<string, string> classicCommands) =>
            new[] { setupArgument };
    }
}

namespace OpcLabs.BaseLib.Extensibility.Internal
{
    public interface IPluginManagement
    {
        IEnumerable<string> Plugins { get; }
    }
}

namespace OpcLabs.BaseLib.Extensions
{
    public static class ServiceProviderExtensions
    {
        public static T GetRequiredServiceNonNull<T>(this IServiceProvider serviceProvider) where T : notnull =>
            serviceProvider.GetRequiredService<T>();
    }
}

namespace OpcLabs.BaseLib.Extensions.Internal
{
    public static class TypeExtensions
    {
        public static EventInfo GetRequiredEvent(this Type type, string name) =>
            type.GetEvent(name) ?? throw new MissingMemberException(type.FullName, name);
    }
}

namespace OpcLabs.BaseLib.Extensions.Configuration
{
    public static class ConfigurationBuilderExtensions
    {
        public static IConfigurationBuilder RemoveCommandLine(this IConfigurationBuilder builder)
        {
            foreach (var source in builder.Sources.OfType<CommandLineConfigurationSource>().ToList())
                builder.Sources.Remove(source);
            return builder;
        }
    }
}

namespace OpcLabs.BaseLib.Extensions.Hosting
{
    public static class StaticHost
    {
        private static readonly IHostBuilder HostBuilder = Host.CreateDefaultBuilder();
        public static IHostBuilder GetHostBuilder() => HostBuilder;
    }

    public static class HostBuilderExtensions
    {
        public static IHostBuilder ConfigureIniConfiguration(this IHostBuilder hostBuilder, bool reloadOnChange) =>
            hostBuilder.ConfigureAppConfiguration((context, builder) => builder.AddIniFile(
                Path.Combine(context.HostingEnvironment.ContentRootPath, "appsettings.ini"), true, reloadOnChange));

        public static IHostBuilder ConfigureXmlConfiguration(this IHostBuilder hostBuilder, bool reloadOnChange) =>
            hostBuilder.ConfigureAppConfiguration((context, builder) => builder.AddXmlFile(
                Path.Combine(context.HostingEnvironment.ContentRootPath, "appsettings.xml"), true, reloadOnChange));

        public static IHostBuilder ConfigureConfigurationInRoamingUserStoreForApplication(this IHostBuilder hostBuilder, bool reloadOnChange) =>
            hostBuilder.ConfigureAppConfiguration((context, builder) => builder.AddJsonFile(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                context.HostingEnvironment.ApplicationName, "appsettings.json"), true, reloadOnChange));
    }

    public class ApplicationInstance
    {
        public static ApplicationInstance Running { get; } = new();

        public bool AppConfigurationPresent() =>
            File.Exists(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
    }
}

namespace OpcLabs.BaseLib.Interaction
{
    public interface IInteractionProvider { }

    public class ConsoleInteractionProvider : IInteractionProvider { }
}

namespace OpcLabs.BaseLib.Interaction.Extensions
{
    public static class GenericInteraction
    {
        public static void Information(IServiceProvider serviceProvider, params string[] texts) =>
            System.Console.WriteLine(string.Concat(texts));
    }
}

namespace OpcLabs.BaseLib.OperationModel
{
    public class OperationEventArgs : EventArgs
    {
        public OperationEventArgs(Exception exception) => Exception = exception;
        public Exception Exception { get; }
        public bool Succeeded => Exception is null;
        protected string Outcome => Succeeded ? "" : $" *** Failure: {Exception.Message}";
    }
}

namespace OpcLabs.BaseLib.Timing
{
    public class SystemTiming
    {
        public static SystemTiming Instance { get; } = new();
        public long GetTickCount64() => Environment.TickCount64;
    }
}

namespace OpcLabs.BaseLib.Utilities.Internal
{
    public static class EnumUtilities
    {
        public static string NameChoiceSyntaxString(Type enumType) => string.Join("|", Enum.GetNames(enumType));
    }
}

namespace OpcLabs.Telemetry
{
    public class TelemetryManagement
    {
        public static TelemetryManagement Instance { get; } = new();
        private bool _enableUsageSegment;

        public bool EnableUsageSegment
        {
            get => _enableUsageSegment;
            set
            {
                _enableUsageSegment = value;
                EnableUsageSegmentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EnableUsageSegmentChanged;

        // Nothing is sent anywhere: the session only marks the run.
        public IDisposable Run() => new MemoryStream();
    }
}
