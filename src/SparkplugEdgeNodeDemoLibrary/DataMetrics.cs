using System;
using OpcLabs.EasySparkplug;

namespace SparkplugEdgeNodeDemoLibrary;

/// <summary>
/// Supplies read-write metrics of each scalar data type, under the "Static" folder.
/// </summary>
public static class DataMetrics
{
    /// <summary>
    /// Each call builds a new array of new metric objects, so two calls never hand back the same
    /// instances. The string metric starts from "" rather than default(string), which would be
    /// null.
    /// </summary>
    public static SparkplugMetric[] Create()
    {
        // Each metric holds the value last written to it, starting from its type's default.
        return new[]
        {
            new SparkplugMetric("Static/BooleanValue")
                .ReadWriteValue(default(bool)),
            new SparkplugMetric("Static/Int8Value")
                .ReadWriteValue(default(sbyte)),
            new SparkplugMetric("Static/Int16Value")
                .ReadWriteValue(default(short)),
            new SparkplugMetric("Static/Int32Value")
                .ReadWriteValue(default(int)),
            new SparkplugMetric("Static/Int64Value")
                .ReadWriteValue(default(long)),
            new SparkplugMetric("Static/UInt8Value")
                .ReadWriteValue(default(byte)),
            new SparkplugMetric("Static/UInt16Value")
                .ReadWriteValue(default(ushort)),
            new SparkplugMetric("Static/UInt32Value")
                .ReadWriteValue(default(uint)),
            new SparkplugMetric("Static/UInt64Value")
                .ReadWriteValue(default(ulong)),
            new SparkplugMetric("Static/FloatValue")
                .ReadWriteValue(default(float)),
            new SparkplugMetric("Static/DoubleValue")
                .ReadWriteValue(default(double)),
            new SparkplugMetric("Static/StringValue")
                .ReadWriteValue(""),
            new SparkplugMetric("Static/DateTimeValue")
                .ReadWriteValue(default(DateTime)),
        };
    }
}
