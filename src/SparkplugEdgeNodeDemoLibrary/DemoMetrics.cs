using System;
using OpcLabs.EasySparkplug;

namespace SparkplugEdgeNodeDemoLibrary;

public static class DemoMetrics
{
    /// <summary>
    /// One generator is shared by every metric created here, so all read functions draw from the
    /// same sequence.
    /// </summary>
    private static readonly Random Random = new();

    public static SparkplugMetric[] Create()
    {
        // Each call builds new metric instances, so the "Simple" value starts at zero for every
        // caller.
        return new[]
        {
            new SparkplugMetric("Simple")
                .ReadWriteValue(0),
            new SparkplugMetric("Random")
                .ReadValueFunction(() => Random.NextDouble()),
            new SparkplugMetric("Random/Nested")
                .ReadValueFunction(() => Random.NextDouble()),
            new SparkplugMetric("WriteFailure")
                .WriteFunction<int>(data => false) // Always fails
        };
    }
}
