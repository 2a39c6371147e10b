using System;
using System.Configuration;

namespace SparkplugCmd.Properties;

/// <summary>
/// The application's saved settings; user-scoped values are kept in the user's configuration file.
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// The user's local application-data folder is created when missing; without it, the user's configuration file has no path.
    /// </summary>
    static Settings() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

    /// <summary>
    /// Whether usage telemetry may be sent.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool AllowTelemetry
    {
        get => (bool)this[nameof(AllowTelemetry)];
        set => this[nameof(AllowTelemetry)] = value;
    }
}
