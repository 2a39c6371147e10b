// Stand-in for the vendor's Sparkplug library: descriptors, data, arguments, events, and the payload and MQTT layers.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Google.Protobuf;
using MQTTnet;
using MQTTnet.Protocol;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.OperationModel;

namespace OpcLabs.EasySparkplug
{
    public enum SparkplugVersions { Version4_0, PayloadA }

    public enum SparkplugDataType
    {
        Unknown = 0, Int8 = 1, Int16 = 2, Int32 = 3, Int64 = 4, UInt8 = 5, UInt16 = 6, UInt32 = 7, UInt64 = 8,
        Float = 9, Double = 10, Boolean = 11, String = 12, DateTime = 13,
    }

    [Flags]
    public enum SparkplugComponentTypes { None = 0, PrimaryApplicationStatus = 1, Payload = 2, EdgeNode = 4, Device = 8 }

    public enum SparkplugMetricIdentificationMode { Name, Alias }

    public class SparkplugBrokerDescriptor
    {
        public SparkplugBrokerDescriptor(string text)
        {
            var uri = new Uri(text.StartsWith("//") ? "mqtt:" + text : text);
            (Text, Host, Port) = (text, uri.Host, uri.IsDefaultPort || uri.Port < 0 ? 1883 : uri.Port);
        }

        public string Text { get; }
        public string Host { get; }
        public int Port { get; }
        public override string ToString() => Text;
    }

    public class SparkplugConnectionDescriptor
    {
        public SparkplugBrokerDescriptor BrokerDescriptor { get; set; } = new("mqtt://localhost");
        public string ClientId { get; set; }
    }

    public class SparkplugSystemDescriptor
    {
        public SparkplugConnectionDescriptor ConnectionDescriptor { get; set; } = new();
        public SparkplugVersions SparkplugVersion { get; set; } = SparkplugVersions.Version4_0;
        internal string Namespace => SparkplugVersion == SparkplugVersions.PayloadA ? "spAv1.0" : "spBv1.0";
        internal string StateTopic(string hostId) => hostId is null ? null : $"{Namespace}/STATE/{hostId}";
    }

    public class SparkplugHostDescriptor : SparkplugSystemDescriptor
    {
        public string HostId { get; set; }
    }

    public class SparkplugData
    {
        private static readonly (SparkplugDataType DataType, Type Type)[] Types =
        {
            (SparkplugDataType.Int8, typeof(sbyte)), (SparkplugDataType.Int16, typeof(short)), (SparkplugDataType.Int32, typeof(int)),
            (SparkplugDataType.Int64, typeof(long)), (SparkplugDataType.UInt8, typeof(byte)), (SparkplugDataType.UInt16, typeof(ushort)),
            (SparkplugDataType.UInt32, typeof(uint)), (SparkplugDataType.UInt64, typeof(ulong)), (SparkplugDataType.Float, typeof(float)),
            (SparkplugDataType.Double, typeof(double)), (SparkplugDataType.Boolean, typeof(bool)), (SparkplugDataType.String, typeof(string)),
            (SparkplugDataType.DateTime, typeof(DateTime)),
        };

        public SparkplugData()
        {
        }

        public SparkplugData(object value, SparkplugDataType dataType) => (Value, DataType) = (value, dataType);

        public object Value { get; set; }
        public SparkplugDataType DataType { get; set; }
        public bool IsHistorical { get; set; }
        public bool IsTransient { get; set; }

        internal SparkplugDataType EffectiveDataType => DataType != SparkplugDataType.Unknown ? DataType
            : Value is null ? SparkplugDataType.String : DataTypeOf(Value.GetType());

        internal static SparkplugDataType DataTypeOf(Type type) => Types.FirstOrDefault(pair => pair.Type == type).DataType is var dataType
            && dataType != SparkplugDataType.Unknown ? dataType : throw new NotSupportedException($"Type {type} has no Sparkplug data type.");

        internal static object ConvertTo(object value, SparkplugDataType dataType)
        {
            var type = Types.First(pair => pair.DataType == dataType).Type;
            return value is null || value.GetType() == type ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public override string ToString() =>
            $"{(Value is DateTime time ? time.ToString("o") : Convert.ToString(Value, CultureInfo.InvariantCulture))} {{{EffectiveDataType}}}";
    }

    public class SparkplugPayload
    {
        internal SparkplugPayload(Dictionary<string, SparkplugData> metricDataDictionary) => MetricDataDictionary = metricDataDictionary;

        public Dictionary<string, SparkplugData> MetricDataDictionary { get; }
    }

    public interface ISparkplugProducer
    {
        SparkplugData ReadMetric(string metricName);
        void WriteMetric(string metricName, SparkplugData data);
    }

    public interface ISparkplugProducerEvents
    {
        event EventHandler<SparkplugProducerPublishingErrorEventArgs> PublishingError;
    }

    public interface ISparkplugSystemConnectionMonitoring
    {
        event EventHandler<SparkplugConnectionStateChangedEventArgs> SystemConnectionStateChanged;
    }

    public interface IEasySparkplugEdgeNode : ISparkplugProducer, ISparkplugProducerEvents, ISparkplugSystemConnectionMonitoring
    {
        void PerformRebirth();
        void Stop();
    }

    public interface IEasySparkplugNotificationEvents
    {
        event EventHandler<EasySparkplugMetricNotificationEventArgs> MetricNotification;
        event EventHandler<EasySparkplugPayloadNotificationEventArgs> PayloadNotification;
    }

    public class EasySparkplugMetricNotificationEventArgs : OperationEventArgs
    {
        internal EasySparkplugMetricNotificationEventArgs(Exception exception, string source, string metricName, SparkplugData metricData)
            : base(exception) => (Source, MetricName, MetricData) = (source, metricName, metricData);

        public string Source { get; }
        public string MetricName { get; }
        public SparkplugData MetricData { get; }
        public override string ToString() => $"{Source} {MetricName} = {MetricData}{Outcome}";
    }

    public class EasySparkplugPayloadNotificationEventArgs : OperationEventArgs
    {
        internal EasySparkplugPayloadNotificationEventArgs(string messageType, string source, SparkplugPayload payload)
            : base(null) => (MessageType, Source, Payload) = (messageType, source, payload);

        public string MessageType { get; }
        public string Source { get; }
        public SparkplugPayload Payload { get; }

        public override string ToString() => $"{MessageType} {Source}";
    }

    public class SparkplugProducerPublishingErrorEventArgs : OperationEventArgs
    {
        internal SparkplugProducerPublishingErrorEventArgs(Exception exception) : base(exception)
        {
        }

        public override string ToString() => $"Publishing failed:{Outcome}";
    }

    public class SparkplugConnectionStateChangedEventArgs : EventArgs
    {
        internal SparkplugConnectionStateChangedEventArgs(bool connected, SparkplugBrokerDescriptor brokerDescriptor) =>
            (Connected, BrokerDescriptor) = (connected, brokerDescriptor);

        public bool Connected { get; }
        public SparkplugBrokerDescriptor BrokerDescriptor { get; }
        public override string ToString() => (Connected ? "Connected to " : "Disconnected from ") + BrokerDescriptor;
    }

    internal record WireMetric(string Name, ulong? Alias, SparkplugData Data);

    // Sparkplug B payloads (and Sparkplug A, the Kura payload) in protobuf wire format.
    internal static class SparkplugCodec
    {
        private static ulong Now => (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static byte[] Encode(SparkplugVersions version, IEnumerable<WireMetric> metrics, ulong? sequenceNumber)
        {
            bool kura = version == SparkplugVersions.PayloadA;
            return Write(output =>
            {
                output.WriteTag(1, WireFormat.WireType.Varint);
                output.WriteUInt64(Now);
                foreach (var metric in metrics)
                {
                    output.WriteTag(kura ? 5000 : 2, WireFormat.WireType.LengthDelimited);
                    output.WriteBytes(ByteString.CopyFrom(kura ? EncodeKuraMetric(metric) : EncodeMetric(metric)));
                }
                if (sequenceNumber is { } seq && !kura)
                {
                    output.WriteTag(3, WireFormat.WireType.Varint);
                    output.WriteUInt64(seq);
                }
            });
        }

        private static byte[] Write(Action<CodedOutputStream> write)
        {
            using var stream = new MemoryStream();
            using (var output = new CodedOutputStream(stream, true)) write(output);
            return stream.ToArray();
        }

        private static byte[] EncodeMetric(WireMetric metric) => Write(output =>
        {
            var data = metric.Data;
            var dataType = data.EffectiveDataType;
            if (metric.Name is not null)
            {
                output.WriteTag(1, WireFormat.WireType.LengthDelimited);
                output.WriteString(metric.Name);
            }
            if (metric.Alias is { } alias)
            {
                output.WriteTag(2, WireFormat.WireType.Varint);
                output.WriteUInt64(alias);
            }
            output.WriteTag(3, WireFormat.WireType.Varint);
            output.WriteUInt64(Now);
            output.WriteTag(4, WireFormat.WireType.Varint);
            output.WriteUInt32((uint)dataType);
            foreach (var (field, flag) in new[] { (5, data.IsHistorical), (6, data.IsTransient), (7, data.Value is null) })
            {
                if (!flag) continue;
                output.WriteTag(field, WireFormat.WireType.Varint);
                output.WriteBool(true);
            }
            var value = SparkplugData.ConvertTo(data.Value, dataType);
            switch (value)
            {
                case null:
                    break;
                case sbyte or short or int or byte or ushort:
                    output.WriteTag(10, WireFormat.WireType.Varint);
                    output.WriteUInt32(unchecked((uint)Convert.ToInt32(value)));
                    break;
                case uint or long or ulong:
                    output.WriteTag(11, WireFormat.WireType.Varint);
                    output.WriteUInt64(value is long number ? unchecked((ulong)number) : Convert.ToUInt64(value));
                    break;
                case DateTime time:
                    output.WriteTag(11, WireFormat.WireType.Varint);
                    output.WriteUInt64(unchecked((ulong)new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds()));
                    break;
                case float single:
                    output.WriteTag(12, WireFormat.WireType.Fixed32);
                    output.WriteFloat(single);
                    break;
                case double real:
                    output.WriteTag(13, WireFormat.WireType.Fixed64);
                    output.WriteDouble(real);
                    break;
                case bool boolean:
                    output.WriteTag(14, WireFormat.WireType.Varint);
                    output.WriteBool(boolean);
                    break;
                case string text:
                    output.WriteTag(15, WireFormat.WireType.LengthDelimited);
                    output.WriteString(text);
                    break;
            }
        });

        // Kura value types: DOUBLE 0, FLOAT 1, INT64 2, INT32 3, BOOL 4, STRING 5.
        private static byte[] EncodeKuraMetric(WireMetric metric) => Write(output =>
        {
            var value = SparkplugData.ConvertTo(metric.Data.Value, metric.Data.EffectiveDataType);
            var (type, field, wireType) = value switch
            {
                double => (0, 3, WireFormat.WireType.Fixed64),
                float => (1, 4, WireFormat.WireType.Fixed32),
                sbyte or short or int or byte or ushort => (3, 6, WireFormat.WireType.Varint),
                bool => (4, 7, WireFormat.WireType.Varint),
                string or null => (5, 8, WireFormat.WireType.LengthDelimited),
                _ => (2, 5, WireFormat.WireType.Varint),
            };
            output.WriteTag(1, WireFormat.WireType.LengthDelimited);
            output.WriteString(metric.Name ?? "");
            output.WriteTag(2, WireFormat.WireType.Varint);
            output.WriteEnum(type);
            if (value is null) return;
            output.WriteTag(field, wireType);
            switch (value)
            {
                case double number: output.WriteDouble(number); break;
                case float single: output.WriteFloat(single); break;
                case bool boolean: output.WriteBool(boolean); break;
                case string text: output.WriteString(text); break;
                case DateTime time: output.WriteInt64(new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds()); break;
                default:
                    if (type == 3) output.WriteInt32(Convert.ToInt32(value));
                    else output.WriteInt64(unchecked(value is ulong large ? (long)large : Convert.ToInt64(value)));
                    break;
            }
        });

        public static List<WireMetric> Decode(SparkplugVersions version, byte[] bytes)
        {
            bool kura = version == SparkplugVersions.PayloadA;
            var metrics = new List<WireMetric>();
            var input = new CodedInputStream(bytes);
            for (uint tag; (tag = input.ReadTag()) != 0;)
            {
                switch (WireFormat.GetTagFieldNumber(tag))
                {
                    case 2 when !kura:
                    case 5000 when kura:
                        var metricBytes = input.ReadBytes().ToByteArray();
                        metrics.Add(kura ? DecodeKuraMetric(metricBytes) : DecodeMetric(metricBytes));
                        break;
                    default:
                        input.SkipLastField();
                        break;
                }
            }
            return metrics;
        }

        private static WireMetric DecodeMetric(byte[] bytes)
        {
            string name = null;
            ulong? alias = null;
            object raw = null;
            bool isNull = false;
            var data = new SparkplugData();
            var input = new CodedInputStream(bytes);
            for (uint tag; (tag = input.ReadTag()) != 0;)
            {
                switch (WireFormat.GetTagFieldNumber(tag))
                {
                    case 1: name = input.ReadString(); break;
                    case 2: alias = input.ReadUInt64(); break;
                    case 4: data.DataType = (SparkplugDataType)input.ReadUInt32(); break;
                    case 5: data.IsHistorical = input.ReadBool(); break;
                    case 6: data.IsTransient = input.ReadBool(); break;
                    case 7: isNull = input.ReadBool(); break;
                    case 10: raw = input.ReadUInt32(); break;
                    case 11: raw = input.ReadUInt64(); break;
                    case 12: raw = input.ReadFloat(); break;
                    case 13: raw = input.ReadDouble(); break;
                    case 14: raw = input.ReadBool(); break;
                    case 15: raw = input.ReadString(); break;
                    default: input.SkipLastField(); break;
                }
            }
            if (!isNull && raw is not null)
                data.Value = (data.DataType, raw) switch
                {
                    (SparkplugDataType.Int8, uint number) => unchecked((sbyte)number),
                    (SparkplugDataType.Int16, uint number) => unchecked((short)number),
                    (SparkplugDataType.Int32, uint number) => unchecked((int)number),
                    (SparkplugDataType.Int64, ulong number) => unchecked((long)number),
                    (SparkplugDataType.DateTime, ulong number) => DateTimeOffset.FromUnixTimeMilliseconds(unchecked((long)number)).UtcDateTime,
                    (SparkplugDataType.Unknown, _) => raw,
                    _ => SparkplugData.ConvertTo(raw, data.DataType),
                };
            return new WireMetric(name, alias, data);
        }

        private static WireMetric DecodeKuraMetric(byte[] bytes)
        {
            string name = null;
            var data = new SparkplugData();
            var input = new CodedInputStream(bytes);
            for (uint tag; (tag = input.ReadTag()) != 0;)
            {
                switch (WireFormat.GetTagFieldNumber(tag))
                {
                    case 1: name = input.ReadString(); break;
                    case 2:
                        data.DataType = input.ReadEnum() switch
                        {
                            0 => SparkplugDataType.Double, 1 => SparkplugDataType.Float, 2 => SparkplugDataType.Int64,
                            3 => SparkplugDataType.Int32, 4 => SparkplugDataType.Boolean, _ => SparkplugDataType.String,
                        };
                        break;
                    case 3: data.Value = input.ReadDouble(); break;
                    case 4: data.Value = input.ReadFloat(); break;
                    case 5: data.Value = input.ReadInt64(); break;
                    case 6: data.Value = input.ReadInt32(); break;
                    case 7: data.Value = input.ReadBool(); break;
                    case 8: data.Value = input.ReadString(); break;
                    default: input.SkipLastField(); break;
                }
            }
            return new WireMetric(name, null, data);
        }

        public static byte[] EncodeState(bool online) =>
            Encoding.UTF8.GetBytes($"{{\"online\":{(online ? "true" : "false")},\"timestamp\":{Now}}}");

        public static bool IsOnline(byte[] payload)
        {
            try
            {
                return JsonDocument.Parse(payload).RootElement.GetProperty("online").GetBoolean();
            }
            catch (Exception exception) when (exception is JsonException or KeyNotFoundException or InvalidOperationException)
            {
                return Encoding.UTF8.GetString(payload) == "ONLINE";
            }
        }
    }

    // The MQTT side, on MQTTnet.
    internal static class SparkplugTransport
    {
        public static IMqttClient Connect(SparkplugConnectionDescriptor connection, string willTopic, byte[] willPayload, bool willRetain,
            Action<string, byte[]> onMessage, Action onDisconnected)
        {
            var client = new MqttClientFactory().CreateMqttClient();
            var builder = new MqttClientOptionsBuilder()
                .WithTcpServer(connection.BrokerDescriptor.Host, connection.BrokerDescriptor.Port)
                .WithClientId(connection.ClientId ?? $"SparkplugCmd-{Guid.NewGuid():N}")
                .WithCleanSession();
            if (willTopic is not null)
                builder = builder.WithWillTopic(willTopic).WithWillPayload(willPayload).WithWillRetain(willRetain)
                    .WithWillQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce);
            client.ApplicationMessageReceivedAsync += eventArgs =>
            {
                onMessage(eventArgs.ApplicationMessage.Topic, eventArgs.ApplicationMessage.Payload.ToArray());
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += _ =>
            {
                onDisconnected?.Invoke();
                return Task.CompletedTask;
            };
            client.ConnectAsync(builder.Build()).GetAwaiter().GetResult();
            return client;
        }

        public static void Subscribe(IMqttClient client, params string[] topicFilters)
        {
            foreach (var topicFilter in topicFilters.Where(filter => filter is not null))
                client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topicFilter).Build()).GetAwaiter().GetResult();
        }

        public static void Publish(IMqttClient client, string topic, byte[] payload, bool retain = false) =>
            client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).WithRetainFlag(retain)
                .WithQualityOfServiceLevel(retain ? MqttQualityOfServiceLevel.AtLeastOnce : MqttQualityOfServiceLevel.AtMostOnce)
                .Build()).GetAwaiter().GetResult();

        public static void Disconnect(IMqttClient client)
        {
            client.DisconnectAsync().GetAwaiter().GetResult();
            client.Dispose();
        }
    }
}

namespace OpcLabs.EasySparkplug.OperationModel
{
    public class SparkplugArguments
    {
        public SparkplugHostDescriptor HostDescriptor { get; set; }
        public string GroupId { get; set; } = "#";
        public string EdgeNodeId { get; set; } = "#";
        public string DeviceId { get; set; } = "#";
        public string MetricName { get; set; } = "#";
    }

    public class SparkplugSubscriptionArguments : SparkplugArguments
    {
        public bool AllowUnknownMetrics { get; set; }
        public SparkplugComponentTypes ComponentTypes { get; set; } =
            SparkplugComponentTypes.PrimaryApplicationStatus | SparkplugComponentTypes.Payload;
    }

    public class SparkplugMetricSubscriptionArguments : SparkplugSubscriptionArguments
    {
        public BooleanFilter HistoricalFilter { get; set; }
        public BooleanFilter TransientFilter { get; set; }
    }

    public class EasySparkplugMetricSubscriptionArguments : SparkplugMetricSubscriptionArguments
    {
    }

    public class SparkplugPayloadSubscriptionArguments : SparkplugSubscriptionArguments
    {
        public bool DeliverCompleteDataSet { get; set; }
    }

    public class EasySparkplugPayloadSubscriptionArguments : SparkplugPayloadSubscriptionArguments
    {
    }

    public class SparkplugPublicationArguments : SparkplugArguments
    {
    }

    public class SparkplugMetricPublicationArguments : SparkplugPublicationArguments
    {
        public SparkplugData MetricData { get; set; } = new();
        public SparkplugComponentTypes ComponentType { get; set; } = SparkplugComponentTypes.EdgeNode;
        public SparkplugMetricIdentificationMode MetricIdentificationMode { get; set; }
    }
}

namespace OpcLabs.EasySparkplug.Services
{
    public interface ISparkplugProducerMonitoring
    {
        event EventHandler Birth;
        event EventHandler Death;
        event EventHandler Rebirth;
    }
}
