using System;
using OpcLabs.EasySparkplug;

namespace SparkplugEdgeNodeDemoLibrary;

#region Class ConsoleMetrics

/// <summary>
/// Supplies metrics whose writes print text on the console.
/// </summary>
public static class ConsoleMetrics
{
    #region Creating Metrics

    public static SparkplugMetric[] Create()
    {
        // Both metrics are non-readable, so a host can only set them; each write goes straight to
        // the console with no added formatting.
        return new[]
        {
            new SparkplugMetric("Write")
                .Readable(false)
                .WriteValueAction<string>(s => Console.Write(s)),
            new SparkplugMetric("WriteLine")
                .Readable(false)
                .WriteValueAction<string>(s => Console.WriteLine(s)),
        };
    }

    #endregion
}

#endregion
