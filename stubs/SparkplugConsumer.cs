// Stand-in for the vendor's Sparkplug consumer (host application side), subscribing and publishing over MQTTnet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Microsoft.Extensions.Configuration;
using MQTTnet;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Extensibility.Internal;
using OpcLabs.EasySparkplug.OperationModel;
using OpcLabs.EasySparkplugComponents.Subscriptions;

namespace OpcLabs.EasySparkplugComponents.Subscriptions
{
    public class SparkplugSubscription
    {
        internal SparkplugSubscription(SparkplugSubscriptionArguments arguments, Action<SparkplugSubscription, string, string, List<WireMetricName>> deliver) =>
            (Arguments, Deliver) = (arguments, deliver);

        public SparkplugSubscriptionArguments Arguments { get; }
        internal Action<SparkplugSubscription, string, string, List<WireMetricName>> Deliver { get; }

        internal bool Matches(string groupId, string edgeNodeId, string deviceId) =>
            (Arguments.GroupId is "#" || Arguments.GroupId == groupId)
            && (Arguments.EdgeNodeId is "#" || Arguments.EdgeNodeId == edgeNodeId)
            && (Arguments.DeviceId is "#" || Arguments.DeviceId == deviceId);

        internal bool MetricMatches(string metricName) => Arguments.MetricName is "#"
            || (Arguments.MetricName.EndsWith("/#") ? metricName.StartsWith(Arguments.MetricName[..^1]) : metricName == Arguments.MetricName);
    }

    internal record WireMetricName(string Name, OpcLabs.EasySparkplug.SparkplugData Data, bool Known);
}

namespace OpcLabs.EasySparkplug
{
    public interface IEasySparkplugConsumer
    {
        void EdgeNodeRebirth(SparkplugHostDescriptor hostDescriptor, string groupId, string edgeNodeId);
        void PublishMetric(SparkplugMetricPublicationArguments metricPublicationArguments);
        int SubscribeMetric(SparkplugMetricSubscriptionArguments arguments, EventHandler<EasySparkplugMetricNotificationEventArgs> callback);
        int SubscribePayload(SparkplugPayloadSubscriptionArguments arguments, EventHandler<EasySparkplugPayloadNotificationEventArgs> callback);
        void UnsubscribeMetric(int handle);
        void UnsubscribePayload(int handle);
    }

    public static class EasySparkplugConsumerCore
    {
        public static SparkplugHostDescriptor DefaultImplicitHostDescriptor => new();
    }

    public class EasySparkplugConsumer : IEasySparkplugConsumer, IPluginManagement, IDisposable
    {
        private readonly object _lock = new();
        private readonly object _connectLock = new();
        private readonly Dictionary<int, SparkplugSubscription> _subscriptions = new();
        private readonly Dictionary<string, List<WireMetric>> _births = new();
        private readonly Dictionary<string, Dictionary<string, SparkplugData>> _lastKnown = new();
        private IMqttClient _client;
        private SparkplugHostDescriptor _hostDescriptor;
        private int _lastHandle;

        public EasySparkplugConsumer(IConfiguration configuration) => configuration.GetSection(nameof(EasySparkplugConsumer)).Bind(this);

        public SparkplugHostDescriptor ImplicitHostDescriptor { get; set; } = EasySparkplugConsumerCore.DefaultImplicitHostDescriptor;

        public T GetService<T>() where T : class => this as T;

        IEnumerable<string> IPluginManagement.Plugins => new[]
        {
            $"MQTT transport: MQTTnet {VersionOf(typeof(MqttClientFactory))}",
            $"Sparkplug B payload encoding: Google.Protobuf {VersionOf(typeof(CodedOutputStream))}",
            $"Sparkplug A (Kura) payload encoding: Google.Protobuf {VersionOf(typeof(CodedOutputStream))}",
        };

        private static string VersionOf(Type type) =>
            type.Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0];

        private IMqttClient Connect(SparkplugHostDescriptor hostDescriptor)
        {
            lock (_connectLock)
            {
                if (_client is not null) return _client;
                _hostDescriptor = hostDescriptor ?? ImplicitHostDescriptor;
                var stateTopic = _hostDescriptor.StateTopic(_hostDescriptor.HostId);
                var client = SparkplugTransport.Connect(_hostDescriptor.ConnectionDescriptor, stateTopic, SparkplugCodec.EncodeState(false), true,
                    OnMessage, null);
                SparkplugTransport.Subscribe(client, _hostDescriptor.Namespace + "/#");
                if (stateTopic is not null) SparkplugTransport.Publish(client, stateTopic, SparkplugCodec.EncodeState(true), true);
                return _client = client;
            }
        }

        public void Dispose()
        {
            IMqttClient client;
            lock (_connectLock) (client, _client) = (_client, null);
            if (client is null) return;
            // The client is let go of outside the lock, so that a message being handled can finish.
            if (_hostDescriptor.StateTopic(_hostDescriptor.HostId) is { } stateTopic && client.IsConnected)
                SparkplugTransport.Publish(client, stateTopic, SparkplugCodec.EncodeState(false), true);
            SparkplugTransport.Disconnect(client);
        }

        private int Subscribe(SparkplugSubscriptionArguments arguments, Action<SparkplugSubscription, string, string, List<WireMetricName>> deliver)
        {
            int handle;
            lock (_lock) _subscriptions[handle = ++_lastHandle] = new SparkplugSubscription(arguments, deliver);
            Connect(arguments.HostDescriptor);
            return handle;
        }

        private void Unsubscribe(int handle)
        {
            lock (_lock)
                if (!_subscriptions.Remove(handle)) throw new ArgumentException($"Subscription handle {handle} does not exist.");
        }

        public int SubscribePayload(SparkplugPayloadSubscriptionArguments arguments, EventHandler<EasySparkplugPayloadNotificationEventArgs> callback) =>
            Subscribe(arguments, (subscription, messageType, source, metrics) =>
            {
                if (messageType == "STATE")
                {
                    if (arguments.ComponentTypes.HasFlag(SparkplugComponentTypes.PrimaryApplicationStatus))
                        callback(this, new(messageType, source, null));
                    return;
                }
                if (!arguments.ComponentTypes.HasFlag(SparkplugComponentTypes.Payload)) return;
                if (arguments.DeliverCompleteDataSet)
                    metrics = _lastKnown[source].Select(pair => new WireMetricName(pair.Key, pair.Value, IsKnown(source, pair.Key))).ToList();
                var metricData = metrics.Where(metric => (metric.Known || arguments.AllowUnknownMetrics) && subscription.MetricMatches(metric.Name))
                    .GroupBy(metric => metric.Name).ToDictionary(group => group.Key, group => group.Last().Data);
                if (metricData.Count == 0 && messageType.EndsWith("DATA")) return;
                callback(this, new(messageType, source, new SparkplugPayload(metricData)));
            });

        public int SubscribeMetric(SparkplugMetricSubscriptionArguments arguments, EventHandler<EasySparkplugMetricNotificationEventArgs> callback) =>
            Subscribe(arguments, (subscription, messageType, source, metrics) =>
            {
                if (messageType == "STATE" || !arguments.ComponentTypes.HasFlag(SparkplugComponentTypes.Payload)) return;
                foreach (var metric in metrics.Where(metric => (metric.Known || arguments.AllowUnknownMetrics) && subscription.MetricMatches(metric.Name)
                    && Passes(arguments.HistoricalFilter, metric.Data.IsHistorical) && Passes(arguments.TransientFilter, metric.Data.IsTransient)))
                    callback(this, new(null, source, metric.Name, metric.Data));
            });

        private bool IsKnown(string source, string metricName) =>
            _births.TryGetValue(source, out var birth) && birth.Any(metric => metric.Name == metricName);

        private static bool Passes(BooleanFilter filter, bool value) => filter == BooleanFilter.DontCare || value == (filter == BooleanFilter.True);

        public void UnsubscribePayload(int handle) => Unsubscribe(handle);

        public void UnsubscribeMetric(int handle) => Unsubscribe(handle);

        private void OnMessage(string topic, byte[] payload)
        {
            var parts = topic.Split('/');
            lock (_lock)
            {
                if (parts.Length == 3 && parts[1] == "STATE")
                {
                    var state = $"{parts[2]}: {(SparkplugCodec.IsOnline(payload) ? "online" : "offline")}";
                    foreach (var subscription in _subscriptions.Values.ToList()) subscription.Deliver(subscription, "STATE", state, null);
                    return;
                }
                if (parts.Length < 4 || parts[2].EndsWith("CMD")) return;
                var (groupId, messageType, edgeNodeId, deviceId) = (parts[1], parts[2], parts[3], parts.Length > 4 ? parts[4] : null);
                var source = $"{groupId}/{edgeNodeId}" + (deviceId is null ? "" : "/" + deviceId);
                var wireMetrics = SparkplugCodec.Decode(_hostDescriptor.SparkplugVersion, payload);
                if (messageType.EndsWith("BIRTH"))
                {
                    _births[source] = wireMetrics.Where(metric => metric.Name is not null).ToList();
                    _lastKnown[source] = new Dictionary<string, SparkplugData>();
                }
                var birth = _births.GetValueOrDefault(source);
                if (!_lastKnown.TryGetValue(source, out var lastKnown)) _lastKnown[source] = lastKnown = new Dictionary<string, SparkplugData>();
                var metrics = new List<WireMetricName>();
                foreach (var metric in wireMetrics)
                {
                    var name = metric.Name ?? birth?.FirstOrDefault(item => item.Alias is not null && item.Alias == metric.Alias)?.Name;
                    if (name is null) continue;
                    metrics.Add(new WireMetricName(name, metric.Data, IsKnown(source, name)));
                    lastKnown[name] = metric.Data;
                }
                foreach (var subscription in _subscriptions.Values.ToList().Where(item => item.Matches(groupId, edgeNodeId, deviceId)))
                    subscription.Deliver(subscription, messageType, source, metrics);
            }
        }

        public void PublishMetric(SparkplugMetricPublicationArguments metricPublicationArguments)
        {
            var arguments = metricPublicationArguments;
            var client = Connect(arguments.HostDescriptor);
            bool device = arguments.ComponentType == SparkplugComponentTypes.Device;
            var source = $"{arguments.GroupId}/{arguments.EdgeNodeId}" + (device ? "/" + arguments.DeviceId : "");
            var dataType = arguments.MetricData.EffectiveDataType;
            var data = new SparkplugData(SparkplugData.ConvertTo(arguments.MetricData.Value, dataType), dataType);
            var metric = new WireMetric(arguments.MetricName, null, data);
            if (arguments.MetricIdentificationMode == SparkplugMetricIdentificationMode.Alias)
                lock (_lock)
                {
                    var alias = _births.GetValueOrDefault(source)?.FirstOrDefault(item => item.Name == arguments.MetricName)?.Alias
                        ?? throw new KeyNotFoundException($"No alias of metric '{arguments.MetricName}' is known from a birth of '{source}'.");
                    metric = new WireMetric(null, alias, data);
                }
            SparkplugTransport.Publish(client, $"{_hostDescriptor.Namespace}/{arguments.GroupId}/{(device ? "DCMD" : "NCMD")}/{arguments.EdgeNodeId}" +
                (device ? "/" + arguments.DeviceId : ""), SparkplugCodec.Encode(_hostDescriptor.SparkplugVersion, new[] { metric }, null));
        }

        public void EdgeNodeRebirth(SparkplugHostDescriptor hostDescriptor, string groupId, string edgeNodeId)
        {
            var client = Connect(hostDescriptor);
            var metric = new WireMetric(EasySparkplugEdgeNode.RebirthMetricName, null, new SparkplugData(true, SparkplugDataType.Boolean));
            SparkplugTransport.Publish(client, $"{_hostDescriptor.Namespace}/{groupId}/NCMD/{edgeNodeId}",
                SparkplugCodec.Encode(_hostDescriptor.SparkplugVersion, new[] { metric }, null));
        }
    }
}
