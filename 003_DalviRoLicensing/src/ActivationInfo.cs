namespace DalviRo.Licensing
{
    /// <summary>One machine holding an activation of the licence, as the licence server lists it.</summary>
    public sealed class ActivationInfo
    {
        /// <summary>The device id the activation is bound to.</summary>
        public string DeviceId { get; set; }

        /// <summary>The machine's name as it was given at activation; may be empty.</summary>
        public string MachineName { get; set; }

        /// <summary>When it was activated, as ISO 8601 text.</summary>
        public string ActivatedAt { get; set; }

        /// <summary>The plug-in version that activated it.</summary>
        public string PluginVersion { get; set; }
    }
}
