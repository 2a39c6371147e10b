// Stand-in for the vendor's Sparkplug edge node, its devices and metrics, publishing over MQTTnet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Configuration;
using MQTTnet;
using OpcLabs.EasySparkplug.Services;

namespace OpcLabs.EasySparkplug
{
    public class SparkplugMetric
    {
        private Func<object> _read;
        private Func<object, bool> _write;
        private bool _readable = true;

        public SparkplugMetric(string name) => Name = name;

        public string Name { get; }
        public SparkplugDataType DataType { get; private set; }
        internal ulong Alias { get; set; }
        internal bool IsReadable => _readable && _read is not null;

        public SparkplugMetric Readable(bool readable)
        {
            _readable = readable;
            return this;
        }

        public SparkplugMetric ReadValueFunction<T>(Func<T> function)
        {
            DataType = SparkplugData.DataTypeOf(typeof(T));
            _read = () => function();
            return this;
        }

        public SparkplugMetric WriteFunction<T>(Func<T, bool> function)
        {
            DataType = SparkplugData.DataTypeOf(typeof(T));
            _write = value => function((T)value);
            return this;
        }

        public SparkplugMetric WriteValueAction<T>(Action<T> action) => WriteFunction<T>(value =>
        {
            action(value);
            return true;
        });

        public SparkplugMetric ReadWriteValue<T>(T value) => ReadValueFunction(() => value).WriteFunction<T>(newValue =>
        {
            value = newValue;
            return true;
        });

        internal SparkplugData Read() => IsReadable
            ? new SparkplugData(_read(), DataType)
            : throw new InvalidOperationException($"Metric '{Name}' is not readable.");

        internal void Write(SparkplugData data)
        {
            if (_write is null) throw new InvalidOperationException($"Metric '{Name}' is not writable.");
            if (!_write(SparkplugData.ConvertTo(data.Value, DataType)))
                throw new InvalidOperationException($"Writing metric '{Name}' has failed.");
        }
    }

    public abstract class SparkplugProducer : ISparkplugProducer, ISparkplugProducerMonitoring
    {
        internal readonly Dictionary<SparkplugMetric, object> PublishedValues = new();

        public ICollection<SparkplugMetric> Metrics { get; } = new List<SparkplugMetric>();

        public event EventHandler Birth;
        public event EventHandler Death;
        public event EventHandler Rebirth;

        public T GetService<T>() where T : class => this as T;

        internal void OnBirth(bool rebirth) => (rebirth ? Rebirth : Birth)?.Invoke(this, EventArgs.Empty);
        internal void OnDeath() => Death?.Invoke(this, EventArgs.Empty);

        private SparkplugMetric FindMetric(string metricName) => Metrics.FirstOrDefault(metric => metric.Name == metricName)
            ?? throw new KeyNotFoundException($"Metric '{metricName}' does not exist.");

        public SparkplugData ReadMetric(string metricName) => FindMetric(metricName).Read();

        public void WriteMetric(string metricName, SparkplugData data) => FindMetric(metricName).Write(data);
    }

    public class SparkplugDevice : SparkplugProducer
    {
        public SparkplugDevice(string name, IEnumerable<SparkplugMetric> metrics)
        {
            Name = name;
            foreach (var metric in metrics) Metrics.Add(metric);
        }

        public string Name { get; }
        public override string ToString() => $"Device {Name}";
    }

    public static class EasySparkplugEdgeNodeCore
    {
        public static SparkplugSystemDescriptor DefaultSystemDescriptor => new();
    }

    public class EasySparkplugEdgeNode : SparkplugProducer, IEasySparkplugEdgeNode, IDisposable
    {
        internal const string RebirthMetricName = "Node Control/Rebirth";
        private readonly object _lock = new();
        private IMqttClient _client;
        private Timer _timer;
        private bool _born;
        private ulong _sequenceNumber;
        private long _birthDeathSequenceNumber = -1;

        public EasySparkplugEdgeNode(IConfiguration configuration) => configuration.GetSection(nameof(EasySparkplugEdgeNode)).Bind(this);

        public SparkplugSystemDescriptor SystemDescriptor { get; set; } = EasySparkplugEdgeNodeCore.DefaultSystemDescriptor;
        public string GroupId { get; set; } = "easyGroup";
        public string EdgeNodeId { get; set; } = "easySparkplugDemo";
        public string PrimaryHostId { get; set; }
        public ICollection<SparkplugDevice> Devices { get; } = new List<SparkplugDevice>();

        public event EventHandler<EasySparkplugMetricNotificationEventArgs> MetricNotification;
        public event EventHandler<SparkplugProducerPublishingErrorEventArgs> PublishingError;
        public event EventHandler<SparkplugConnectionStateChangedEventArgs> SystemConnectionStateChanged;

        private IEnumerable<SparkplugProducer> Producers => Devices.Prepend<SparkplugProducer>(this);
        private SparkplugVersions Version => SystemDescriptor.SparkplugVersion;

        public SparkplugDevice GetDevice(string name) => Devices.FirstOrDefault(device => device.Name == name)
            ?? throw new KeyNotFoundException($"Device '{name}' does not exist.");

        private string Topic(string messageType, SparkplugProducer producer) =>
            $"{SystemDescriptor.Namespace}/{GroupId}/{messageType}/{EdgeNodeId}" + (producer is SparkplugDevice device ? "/" + device.Name : "");

        public override string ToString() => $"Edge node {GroupId}/{EdgeNodeId}";

        public void Start()
        {
            lock (_lock)
            {
                if (_client is not null) return;
                _birthDeathSequenceNumber++;
                ulong alias = 0;
                foreach (var metric in Producers.SelectMany(producer => producer.Metrics)) metric.Alias = ++alias;
                var stateTopic = SystemDescriptor.StateTopic(PrimaryHostId);
                _client = SparkplugTransport.Connect(SystemDescriptor.ConnectionDescriptor, Topic("NDEATH", this), DeathPayload(), false,
                    OnMessage, () => SystemConnectionStateChanged?.Invoke(this, new(false, SystemDescriptor.ConnectionDescriptor.BrokerDescriptor)));
                SystemConnectionStateChanged?.Invoke(this, new(true, SystemDescriptor.ConnectionDescriptor.BrokerDescriptor));
                SparkplugTransport.Subscribe(_client, Topic("NCMD", this), Topic("DCMD", this) + "/+", stateTopic);
                if (stateTopic is null) PublishBirths(false);
                _timer = new Timer(_ => PublishData(), null, 1000, 1000);
            }
        }

        public void Stop()
        {
            IMqttClient client;
            lock (_lock)
            {
                if (_client is null) return;
                _timer.Dispose();
                if (_born)
                    foreach (var device in Devices)
                    {
                        Publish(Topic("DDEATH", device), Array.Empty<WireMetric>());
                        device.OnDeath();
                    }
                client = _client;
                _client = null;
                if (client.IsConnected) SparkplugTransport.Publish(client, Topic("NDEATH", this), DeathPayload());
                if (_born) OnDeath();
                _born = false;
            }
            // The client is let go of outside the lock, so that a message being handled can finish.
            SparkplugTransport.Disconnect(client);
        }

        public void Dispose() => Stop();

        public void PerformRebirth()
        {
            lock (_lock)
            {
                if (_client is null) throw new InvalidOperationException("The edge node is not started.");
                PublishBirths(true);
            }
        }

        private WireMetric BirthDeathSequenceMetric =>
            new("bdSeq", null, new SparkplugData(_birthDeathSequenceNumber, SparkplugDataType.Int64));

        private byte[] DeathPayload() => SparkplugCodec.Encode(Version, new[] { BirthDeathSequenceMetric }, null);

        private void Publish(string topic, IEnumerable<WireMetric> metrics)
        {
            var payload = SparkplugCodec.Encode(Version, metrics, _sequenceNumber);
            _sequenceNumber = (_sequenceNumber + 1) % 256;
            try
            {
                SparkplugTransport.Publish(_client, topic, payload);
            }
            catch (Exception exception)
            {
                PublishingError?.Invoke(this, new(exception));
            }
        }

        private void PublishBirths(bool rebirth)
        {
            _sequenceNumber = 0;
            foreach (var producer in Producers)
            {
                var metrics = producer.Metrics.Select(metric =>
                {
                    object value = null;
                    if (metric.IsReadable)
                        try { value = metric.Read().Value; } catch (Exception) { }
                    producer.PublishedValues[metric] = value;
                    return new WireMetric(metric.Name, metric.Alias, new SparkplugData(value, metric.DataType));
                }).ToList();
                if (producer == this)
                    metrics.InsertRange(0, new[]
                    {
                        BirthDeathSequenceMetric,
                        new WireMetric(RebirthMetricName, null, new SparkplugData(false, SparkplugDataType.Boolean)),
                    });
                Publish(Topic(producer == this ? "NBIRTH" : "DBIRTH", producer), metrics);
                producer.OnBirth(rebirth);
            }
            _born = true;
        }

        private void PublishData()
        {
            lock (_lock)
            {
                if (_client is null || !_born) return;
                foreach (var producer in Producers)
                {
                    var changed = new List<WireMetric>();
                    foreach (var metric in producer.Metrics.Where(metric => metric.IsReadable))
                    {
                        object value;
                        try { value = metric.Read().Value; } catch (Exception) { continue; }
                        if (producer.PublishedValues.TryGetValue(metric, out var published) && Equals(published, value)) continue;
                        producer.PublishedValues[metric] = value;
                        changed.Add(new WireMetric(metric.Name, metric.Alias, new SparkplugData(value, metric.DataType)));
                    }
                    if (changed.Count > 0) Publish(Topic(producer == this ? "NDATA" : "DDATA", producer), changed);
                }
            }
        }

        private void OnMessage(string topic, byte[] payload)
        {
            lock (_lock)
            {
                if (_client is null) return;
                var parts = topic.Split('/');
                if (parts[1] == "STATE")
                {
                    if (!_born && SparkplugCodec.IsOnline(payload)) PublishBirths(false);
                    return;
                }
                var producer = parts.Length > 4 ? Devices.FirstOrDefault(device => device.Name == parts[4]) : (SparkplugProducer)this;
                if (producer is null) return;
                var source = $"{GroupId}/{EdgeNodeId}" + (parts.Length > 4 ? "/" + parts[4] : "");
                foreach (var wireMetric in SparkplugCodec.Decode(Version, payload))
                {
                    var metric = producer.Metrics.FirstOrDefault(item => wireMetric.Name is null ? item.Alias == wireMetric.Alias : item.Name == wireMetric.Name);
                    var name = metric?.Name ?? wireMetric.Name ?? $"(alias {wireMetric.Alias})";
                    if (producer == this && name == RebirthMetricName)
                    {
                        if (true.Equals(wireMetric.Data.Value)) PublishBirths(true);
                        continue;
                    }
                    Exception exception = null;
                    try
                    {
                        if (metric is null) throw new KeyNotFoundException($"Metric '{name}' does not exist.");
                        metric.Write(wireMetric.Data);
                    }
                    catch (Exception caught)
                    {
                        exception = caught;
                    }
                    MetricNotification?.Invoke(this, new(exception, source, name, wireMetric.Data));
                }
            }
        }
    }
}
