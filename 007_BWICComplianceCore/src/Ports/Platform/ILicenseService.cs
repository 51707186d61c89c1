using BWICCompliance.Core.Model.Licensing;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// The connection to the licensing service, as far as the core sees it. Activation, refresh,
    /// trials and the device list stay on the implementation, whose types belong to the licensing
    /// client and not to the core.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>The licence as it stands on this machine, in the core's terms.</summary>
        LicenceReading Read();

        /// <summary>This machine's device id, as the licence server knows it.</summary>
        string DeviceId { get; }

        /// <summary>The device id shortened for showing to a person.</summary>
        string DeviceIdForDisplay { get; }

        /// <summary>Where the licence is stored on this machine.</summary>
        string LicenseFilePath { get; }

        /// <summary>Whether the licence enables the feature named by <paramref name="featureKey"/>.</summary>
        bool IsFeatureEnabled(string featureKey);

        /// <summary>How many openings one run may cover, or null when there is no limit.</summary>
        int? MaxOpeningsPerRun { get; }
    }
}
