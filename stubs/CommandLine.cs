// Stand-in for the vendor's command-line framework, built on McMaster.Extensions.CommandLineUtils.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using McMaster.Extensions.CommandLineUtils;
using McMaster.Extensions.CommandLineUtils.HelpText;
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.BaseLib.Extensibility.Internal;
using OpcLabs.BaseLib.Interaction;
using OpcLabs.BaseLib.Interaction.Extensions;
using OpcLabs.BaseLib.Utilities.Internal;
using OpcLabs.CommandLine.Commands;
using OpcLabs.Telemetry;

namespace OpcLabs.CommandLine
{
    public class CommandParameter
    {
        public CommandParameter(string name, string syntax) => (Name, Syntax) = (name, syntax);
        public string Name { get; }
        public string Syntax { get; }
        public override string ToString() => $"<{Name}>";
    }

    public static class StockParameters
    {
        public static CommandParameter TypedValue(CommandBase command) =>
            command.AddParameter("typedValue", "[<TypeName>]<text>|<text>");
    }

    public static class CommandLineExtensions
    {
        public static string ValueNotNull(this CommandArgument argument) =>
            argument.Value ?? throw new ArgumentException($"No value for '{argument.Name}'.");

        public static string ValueNotNull(this CommandOption option) =>
            option.Value() ?? throw new ArgumentException($"No value for '{option.LongName}'.");

        public static int Main(this CommandLineApplication application, CommonRootCommand rootCommand, string[] args) =>
            rootCommand.Main(args);
    }

    public static class CommandLineApplicationUtilities
    {
        public static CommandLineApplication CreateCommon(string name)
        {
            var application = new CommandLineApplication
            {
                Name = name,
                ClusterOptions = false,
                ResponseFileHandling = ResponseFileHandling.ParseArgsAsSpaceSeparated,
            };
            application.HelpOption("-?|-h|--help");
            application.VersionOption("--version", Assembly.GetEntryAssembly()?
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);
            return application;
        }
    }

    internal class HelpGenerator : DefaultHelpTextGenerator
    {
        public static readonly HelpGenerator Instance = new();

        protected override void GenerateCommands(CommandLineApplication application, TextWriter output,
            IReadOnlyList<CommandLineApplication> visibleCommands, int firstColumnWidth)
        {
            if (visibleCommands.Count == 0) return;
            output.WriteLine();
            output.WriteLine("Commands:");
            WriteCommands(application, output, "  ", Math.Max(0, CommandBase.Find(application)?.MoreLevels ?? 0));
        }

        private static void WriteCommands(CommandLineApplication application, TextWriter output, string indent, int moreLevels)
        {
            foreach (var command in application.Commands)
            {
                output.WriteLine($"{indent}{string.Join("|", command.Names),-30} {command.Description}");
                if (moreLevels > 0) WriteCommands(command, output, indent + "  ", moreLevels - 1);
            }
        }

        protected override void GenerateFooter(CommandLineApplication application, TextWriter output)
        {
            base.GenerateFooter(application, output);
            var command = CommandBase.Find(application);
            if (command is null) return;
            if (command.Parameters.Count > 0)
            {
                output.WriteLine();
                output.WriteLine("Parameters:");
                foreach (var parameter in command.Parameters) output.WriteLine($"  {parameter,-30} {parameter.Syntax}");
            }
            var examples = command.MakeUsageExamples(command.UsagePrefix);
            if (examples.Trim().Length > 0) output.WriteLine($"{Environment.NewLine}Usage examples:{examples}");
            var extendedHelpText = command.MakeExtendedHelpText();
            if (extendedHelpText.Trim().Length > 0) output.WriteLine(extendedHelpText);
        }
    }
}

namespace OpcLabs.CommandLine.Commands
{
    public abstract class CommandBase
    {
        private static readonly ConditionalWeakTable<CommandLineApplication, CommandBase> Commands = new();
        private readonly List<Action> _handlers = new();
        private readonly List<CommandOption> _options = new();
        private readonly List<CommandArgument> _arguments = new();
        private readonly List<CommandLineApplication> _subcommands = new();
        private readonly List<string> _usageExamples = new();

        protected CommandBase(CommandLineApplication application, CommandBase parentCommand, IServiceProvider serviceProvider,
            int moreLevels, Action<CommandBase> initialize = null)
        {
            Application = application;
            ParentCommand = parentCommand;
            ServiceProvider = serviceProvider;
            MoreLevels = moreLevels;
            Commands.TryAdd(application, this);
            initialize?.Invoke(this);
            Reset(parentCommand);
        }

        public CommandLineApplication Application { get; }
        public CommandBase ParentCommand { get; }
        public IServiceProvider ServiceProvider { get; }
        public int MoreLevels { get; }
        internal List<CommandParameter> Parameters { get; } = new();

        public CommonRootCommand Root => this as CommonRootCommand ?? ParentCommand.Root;
        public bool IsInteractive => Root.InteractiveMode;
        public IInteractionProvider InteractionProvider => Root.Interaction;

        public string UsagePrefix
        {
            get
            {
                var names = new List<string>();
                for (var command = this; command.ParentCommand is not null; command = command.ParentCommand)
                    names.Insert(0, command.Application.Name + " ");
                return (IsInteractive ? "" : Root.Application.Name + " ") + string.Concat(names);
            }
        }

        internal static CommandBase Find(CommandLineApplication application) =>
            Commands.TryGetValue(application, out var command) ? command : null;

        internal bool ArgumentsGiven => _arguments.Any(argument => argument.Values.Count > 0);

        protected virtual void Reset(CommandBase parentCommand)
        {
            foreach (var option in _options) ((List<CommandOption>)Application.Options).Remove(option);
            foreach (var argument in _arguments) ((List<CommandArgument>)Application.Arguments).Remove(argument);
            foreach (var command in _subcommands) ((List<CommandLineApplication>)Application.Commands).Remove(command);
            _options.Clear();
            _arguments.Clear();
            _subcommands.Clear();
            _handlers.Clear();
            _usageExamples.Clear();
            Parameters.Clear();
            Application.ClusterOptions = false;
            Application.HelpTextGenerator = HelpGenerator.Instance;
            if (Application.OptionHelp is null) Application.HelpOption("-?|-h|--help");
        }

        public void AddArgument(string name, string description, Action<CommandLineApplication, CommandArgument> present) =>
            AddArgument(name, description, null, present);

        public void AddArgument(string name, string description, Action<CommandLineApplication, CommandArgument> absent,
            Action<CommandLineApplication, CommandArgument> present)
        {
            var argument = Application.Argument(name, description);
            _arguments.Add(argument);
            _handlers.Add(() =>
            {
                if (argument.Values.Count > 0) present(Application, argument);
                else absent?.Invoke(Application, argument);
            });
        }

        public CommandOption AddOption(string template, string description, Action<CommandLineApplication, CommandOption> present) =>
            AddOption(template, description, template.Contains('<') ? CommandOptionType.SingleValue : CommandOptionType.NoValue, null, present);

        public CommandOption AddOption(string template, string description, CommandOptionType optionType,
            Action<CommandLineApplication, CommandOption> present) =>
            AddOption(template, description, optionType, null, present);

        public CommandOption AddOption(string template, string description, CommandOptionType optionType,
            Action<CommandLineApplication, CommandOption> absent, Action<CommandLineApplication, CommandOption> present)
        {
            var option = Application.Option(template, description, optionType);
            _options.Add(option);
            _handlers.Add(() =>
            {
                if (option.HasValue()) present?.Invoke(Application, option);
                else absent?.Invoke(Application, option);
            });
            return option;
        }

        public void AddCommand(string names, Func<CommandLineApplication, CommandBase> factory)
        {
            var nameList = names.Split('|');
            var application = Application.Command(nameList[0], _ => { });
            foreach (var alias in nameList.Skip(1)) application.AddName(alias);
            _subcommands.Add(application);
            factory(application);
        }

        public CommandParameter AddParameter(string name, string syntax)
        {
            var parameter = new CommandParameter(name, syntax);
            Parameters.Add(parameter);
            return parameter;
        }

        public void AddUsageExample(string example) => _usageExamples.Add(example);

        protected internal virtual string MakeUsageExamples(string prefix) =>
            string.Concat(_usageExamples.Select(example => $"{Environment.NewLine}  {prefix}{example}"));

        protected internal virtual string MakeExtendedHelpText() => "";

        internal virtual void RunHandlers()
        {
            foreach (var handler in _handlers) handler();
        }

        internal void RunPathHandlers()
        {
            ParentCommand?.RunPathHandlers();
            RunHandlers();
        }

        internal int Execute()
        {
            RunPathHandlers();
            return RunCommand();
        }

        protected internal virtual int RunCommand()
        {
            Application.ShowHelp();
            return 0;
        }

        public T ParseEnum<T>(string text) where T : struct, Enum
        {
            long value = 0;
            foreach (var name in text.Split(new[] { '|', ',' }, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Enum.TryParse<T>(name, true, out var member) || !Enum.IsDefined(member))
                    throw new CommandParsingException(Application,
                        $"'{name}' is not a valid {typeof(T).Name}; the choices are: {EnumUtilities.NameChoiceSyntaxString(typeof(T))}");
                value |= Convert.ToInt64(member);
            }
            return (T)Enum.ToObject(typeof(T), value);
        }

        public object EvaluateObject(string text)
        {
            var match = Regex.Match(text, @"^\[(\w+)\](.*)$", RegexOptions.Singleline);
            if (!match.Success) return text;
            var type = Type.GetType("System." + match.Groups[1].Value)
                ?? throw new CommandParsingException(Application, $"Unknown type name '{match.Groups[1].Value}'.");
            return Convert.ChangeType(match.Groups[2].Value, type, CultureInfo.InvariantCulture);
        }

        public bool TryOperation(string message, Action action)
        {
            GenericInteraction.Information(ServiceProvider, message);
            try
            {
                action();
                return true;
            }
            catch (Exception exception)
            {
                Root.OperationFailed = true;
                GenericInteraction.Information(ServiceProvider, "*** Failure: ", exception.Message);
                return false;
            }
        }

        public void SetResultObject(object result) => OutputResult(result, "Result");

        public void OutputResult(object result, string title)
        {
            lock (InteractionProvider)
            {
                if (result is IEnumerable items and not string)
                {
                    GenericInteraction.Information(ServiceProvider, title, ":");
                    foreach (var item in items) GenericInteraction.Information(ServiceProvider, "  ", item?.ToString());
                }
                else GenericInteraction.Information(ServiceProvider, result?.ToString() ?? "(null)");
            }
        }
    }

    public abstract class CommonCommandBase : CommandBase
    {
        protected CommonCommandBase(CommandLineApplication application, CommandBase parentCommand, IServiceProvider serviceProvider,
            int moreLevels, Action<CommandBase> initialize = null)
            : base(application, parentCommand, serviceProvider, moreLevels, initialize)
        {
        }
    }

    public abstract class CommonCommand : CommonCommandBase
    {
        protected CommonCommand(CommandLineApplication application, CommandBase parentCommand, IServiceProvider serviceProvider,
            string description = null, int moreLevels = 0, Action<CommandBase> initialize = null)
            : base(application, parentCommand, serviceProvider, moreLevels, initialize)
        {
            if (description is not null) application.Description = description;
        }
    }

    public abstract class CommonRootCommand : CommonCommand
    {
        private CommandOption _interactiveOption;
        private readonly List<IDisposable> _disposables = new();

        protected CommonRootCommand(CommandLineApplication application, CommandBase parentCommand, IServiceProvider serviceProvider,
            string description = null, int moreLevels = 0)
            : base(application, parentCommand, serviceProvider, description, moreLevels)
        {
        }

        internal bool InteractiveMode { get; private set; }
        internal IInteractionProvider Interaction { get; } = new ConsoleInteractionProvider();
        internal bool OperationFailed { get; set; }
        protected bool ShouldRunInteractively => _interactiveOption.HasValue();
        protected virtual bool IncludeInteropServicesCommand => true;
        public int MinimumWindowHeight { get; set; }
        public int MinimumWindowWidth { get; set; }

        internal void AddDisposable(IDisposable disposable)
        {
            lock (_disposables) _disposables.Add(disposable);
        }

        protected override void Reset(CommandBase parentCommand)
        {
            base.Reset(parentCommand);
            _interactiveOption = AddOption("-i|--interactive", "Run the application interactively", CommandOptionType.NoValue, null);
        }

        protected virtual void Evaluate()
        {
        }

        public virtual int RunInteractiveCommand(CommonCommandBase interactiveCommand) => interactiveCommand.Execute();

        internal int Main(string[] args)
        {
            try
            {
                return Run(args, false);
            }
            finally
            {
                lock (_disposables)
                    for (var i = _disposables.Count - 1; i >= 0; i--) _disposables[i].Dispose();
            }
        }

        private int Run(string[] args, bool interactiveLine)
        {
            try
            {
                var result = Application.Parse(args);
                if (result.SelectedCommand.OptionHelp?.HasValue() == true || Application.OptionVersion?.HasValue() == true) return 0;
                var command = Find(result.SelectedCommand);
                OperationFailed = false;
                int status;
                if (interactiveLine)
                    status = RunInteractiveCommand((CommonCommandBase)command);
                else
                {
                    command.RunPathHandlers();
                    Evaluate();
                    status = ShouldRunInteractively ? RunInteractively() : command.RunCommand();
                }
                return OperationFailed && status == 0 ? 1 : status;
            }
            catch (CommandParsingException exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 2;
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                Console.Error.WriteLine("*** " + exception.Message);
                return 1;
            }
        }

        private int RunInteractively()
        {
            InteractiveMode = true;
            Reset(ParentCommand);
            while (true)
            {
                Console.Write(Application.Name + "> ");
                var line = Console.ReadLine()?.Trim();
                if (line is null || line == "exit") return 0;
                if (line.Length == 0) continue;
                ClearValues(Application);
                Run(SplitLine(line), true);
            }
        }

        private static void ClearValues(CommandLineApplication application)
        {
            foreach (var option in application.Options) option.Reset();
            foreach (var argument in application.Arguments) argument.Reset();
            foreach (var command in application.Commands) ClearValues(command);
        }

        private static string[] SplitLine(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool inWord = false;
            char quote = '\0';
            foreach (var c in line)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    else word.Append(c);
                }
                else if (c is '"' or '\'') (quote, inWord) = (c, true);
                else if (char.IsWhiteSpace(c))
                {
                    if (inWord) words.Add(word.ToString());
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord) words.Add(word.ToString());
            return words.ToArray();
        }
    }

    public abstract class TargetObjectCommand : CommonCommand
    {
        protected TargetObjectCommand(CommandLineApplication application, CommandBase parentCommand, string description, int moreLevels)
            : base(application, parentCommand, parentCommand.ServiceProvider, description, moreLevels)
        {
        }

        public object Target => GetTarget();
        protected abstract object GetTarget();
    }

    public abstract class TargetObjectCommand<T> : TargetObjectCommand
    {
        private readonly Func<CommandBase, T> _factory;
        private T _target;
        private bool _created;

        protected TargetObjectCommand(CommandLineApplication application, Func<CommandBase, T> factory, CommandBase parentCommand,
            string description = null, int moreLevels = 0)
            : base(application, parentCommand, description, moreLevels) => _factory = factory;

        public new T Target
        {
            get
            {
                if (_created) return _target;
                _target = _factory(this);
                _created = true;
                if (_target is IDisposable disposable) Root.AddDisposable(disposable);
                return _target;
            }
        }

        protected override object GetTarget() => Target;

        internal override void RunHandlers()
        {
            if (ArgumentsGiven) _created = false;
            base.RunHandlers();
        }
    }

    public abstract class ActionCommand : CommonCommand
    {
        private TimeSpan? _executionTimeSpan;
        private bool _breakOnEnter = true;

        protected ActionCommand(CommandLineApplication application, CommandBase parentCommand, string description = null, int outputDetailLevel = 0)
            : base(application, parentCommand, parentCommand.ServiceProvider, description)
        {
        }

        protected ActionCommand(CommandLineApplication application, CommandBase parentCommand, int outputDetailLevel, Action<CommandBase> initialize)
            : base(application, parentCommand, parentCommand.ServiceProvider, null, 0, initialize)
        {
        }

        public virtual Type DefaultEventDeclaringType => null;
        public virtual string DefaultEventName => null;
        public virtual object DefaultEventSender => null;
        public virtual bool GeneratesEvents => false;

        protected abstract bool ExecuteCommand();

        protected virtual TimeSpan? GetDefaultNullableExecutionTimeSpan() => null;

        internal int RunTimed(TimeSpan? executionTimeSpan, bool breakOnEnter)
        {
            (_executionTimeSpan, _breakOnEnter) = (executionTimeSpan, breakOnEnter);
            return RunCommand();
        }

        protected internal override int RunCommand()
        {
            try
            {
                ExecuteCommand();
            }
            finally
            {
                (_executionTimeSpan, _breakOnEnter) = (null, true);
            }
            return 0;
        }

        public void ExecuteSynchronously<TState>(Func<TState> begin, Action<TState> end)
        {
            var state = begin();
            try
            {
                Wait(_executionTimeSpan ?? GetDefaultNullableExecutionTimeSpan(), _breakOnEnter);
            }
            finally
            {
                end(state);
            }
        }

        private void Wait(TimeSpan? timeSpan, bool breakOnEnter)
        {
            bool endless = timeSpan is null || timeSpan == Timeout.InfiniteTimeSpan;
            var deadline = endless ? DateTime.MaxValue : DateTime.UtcNow + timeSpan.Value;
            breakOnEnter &= !Console.IsInputRedirected;
            GenericInteraction.Information(ServiceProvider, endless ? "Running" : $"Running for {timeSpan}",
                breakOnEnter ? " (press Enter or Ctrl+C to end)..." : " (press Ctrl+C to end)...");
            using var broken = new ManualResetEventSlim();
            ConsoleCancelEventHandler onCancel = (_, eventArgs) =>
            {
                eventArgs.Cancel = true;
                broken.Set();
            };
            Console.CancelKeyPress += onCancel;
            try
            {
                while (!broken.IsSet && DateTime.UtcNow < deadline)
                {
                    if (breakOnEnter && Console.KeyAvailable && Console.ReadKey(true).Key == ConsoleKey.Enter) break;
                    broken.Wait(100);
                }
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
            }
        }

        public bool IsEventOutputAllowed(bool forEvent) => GeneratesEvents;

        public bool AddEvent(EventInfo eventInfo, object sender, EventArgs eventArgs)
        {
            if (!IsEventOutputAllowed(true)) return false;
            var text = eventArgs.GetType() == typeof(EventArgs) ? sender?.ToString() : eventArgs.ToString();
            lock (InteractionProvider) GenericInteraction.Information(ServiceProvider, eventInfo.Name, ": ", text);
            return true;
        }

        public void SubscribePrologMessage(string text) => GenericInteraction.Information(ServiceProvider, text, "...");
    }

    public abstract class ArgumentsActionCommand<TArguments> : ActionCommand
    {
        protected ArgumentsActionCommand(CommandLineApplication application, CommandBase parentCommand, int argumentSetIndex,
            Func<TArguments> createArguments)
            : base(application, parentCommand, argumentSetIndex,
                command => ((ArgumentsActionCommand<TArguments>)command).CurrentArguments = createArguments())
        {
        }

        protected ArgumentsActionCommand(CommandLineApplication application, CommandBase parentCommand, int? outputDetailLevel,
            Func<TArguments> createArguments)
            : this(application, parentCommand, outputDetailLevel ?? -1, createArguments)
        {
        }

        public TArguments CurrentArguments { get; private set; }
    }

    public class WaitCommand : CommonCommand
    {
        private readonly bool _breakOnEnter;
        private TimeSpan? _timeSpan;

        protected WaitCommand(CommandLineApplication application, CommandBase parentCommand, bool breakOnEnter, string description)
            : base(application, parentCommand, parentCommand.ServiceProvider, description) => _breakOnEnter = breakOnEnter;

        public static void AddToParent(ActionCommand parentCommand) => parentCommand.AddCommand("!wait",
            application => new WaitCommand(application, parentCommand, true, "Wait for the time span, or until Enter or Ctrl+C"));

        protected override void Reset(CommandBase parentCommand)
        {
            base.Reset(parentCommand);
            AddArgument("timeSpan", "Time span (hh:mm:ss, or seconds)",
                (_, _) => _timeSpan = null,
                (_, argument) => _timeSpan = double.TryParse(argument.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)
                    ? TimeSpan.FromSeconds(seconds)
                    : TimeSpan.Parse(argument.Value, CultureInfo.InvariantCulture));
        }

        protected internal override int RunCommand() => ((ActionCommand)ParentCommand).RunTimed(_timeSpan, _breakOnEnter);
    }

    public class SustainCommand : WaitCommand
    {
        private SustainCommand(CommandLineApplication application, CommandBase parentCommand)
            : base(application, parentCommand, false, "Keep running for the time span, or until Ctrl+C")
        {
        }

        public new static void AddToParent(ActionCommand parentCommand) =>
            parentCommand.AddCommand("!sustain", application => new SustainCommand(application, parentCommand));
    }

    public class LicenseInfoProviderCommand : CommonCommand
    {
        private LicenseInfoProviderCommand(CommandLineApplication application, CommandBase parentCommand)
            : base(application, parentCommand, parentCommand.ServiceProvider, "Show the license information")
        {
        }

        public static void AddToParent(CommandBase parentCommand) => parentCommand.AddCommand("licenseInfoProvider",
            application => new LicenseInfoProviderCommand(application, parentCommand));

        protected internal override int RunCommand()
        {
            OutputResult(LicensingManagement.Instance.GetLicenseInformation(), "License information");
            return 0;
        }
    }
}

namespace OpcLabs.CommandLine.Commands.Plugins
{
    public class PluginsCommand : CommonCommand
    {
        private readonly Func<CommandBase, IPluginManagement> _getPluginManagement;

        private PluginsCommand(CommandLineApplication application, CommandBase parentCommand, Func<CommandBase, IPluginManagement> getPluginManagement)
            : base(application, parentCommand, parentCommand.ServiceProvider, "List the plug-ins") => _getPluginManagement = getPluginManagement;

        public static void AddToParent(CommandBase parentCommand, Func<CommandBase, IPluginManagement> getPluginManagement) =>
            parentCommand.AddCommand("plugins", application => new PluginsCommand(application, parentCommand, getPluginManagement));

        protected internal override int RunCommand()
        {
            OutputResult(_getPluginManagement(this).Plugins, "Plug-ins");
            return 0;
        }
    }
}

namespace OpcLabs.CommandLine.Commands.Application
{
    public class ApplicationCommand : CommonCommand
    {
        private ApplicationCommand(CommandLineApplication application, CommandBase parentCommand)
            : base(application, parentCommand, parentCommand.ServiceProvider, "Application-wide operations")
        {
        }

        public static void AddToParent(CommandBase parentCommand) =>
            parentCommand.AddCommand("application", application => new ApplicationCommand(application, parentCommand));

        protected override void Reset(CommandBase parentCommand)
        {
            base.Reset(parentCommand);
            AddCommand("setup", application => new SetupCommand(application, this));
        }
    }

    public class SetupCommand : CommonCommandBase
    {
        public SetupCommand(CommandLineApplication application, CommandBase parentCommand)
            : base(application, parentCommand, parentCommand.ServiceProvider, 0)
        {
            if (application.Parent == parentCommand.Application) application.Description = "Set the application up";
        }

        public void RunInteractively()
        {
            Console.Write("Application setup: may anonymous usage telemetry be sent? (y/n) ");
            var answer = Console.ReadLine()?.Trim() ?? "";
            TelemetryManagement.Instance.EnableUsageSegment = answer.StartsWith("y", StringComparison.OrdinalIgnoreCase);
            GenericInteraction.Information(ServiceProvider, "Usage telemetry ",
                TelemetryManagement.Instance.EnableUsageSegment ? "allowed." : "not allowed.");
        }

        protected internal override int RunCommand()
        {
            RunInteractively();
            return 0;
        }
    }
}
