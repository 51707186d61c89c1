namespace BWICCompliance.Core.Model.Library {
    /// <summary>A manufacturer whose products and tested systems the library holds.</summary>
    public sealed class Manufacturer {
        /// <param name="id">The manufacturer's id, unique within the library.</param>
        /// <param name="name">The name a person reads.</param>
        /// <param name="countryCode">Where it is based, as a country code.</param>
        /// <param name="website">Its website.</param>
        /// <param name="isApproved">True when it has been approved for use; never taken from imported data.</param>
        public Manufacturer(string id, string name, string countryCode, string website, bool isApproved) {
            Id = id;
            Name = name;
            CountryCode = countryCode;
            Website = website;
            IsApproved = isApproved;
        }

        /// <summary>The manufacturer's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>The name a person reads.</summary>
        public string Name { get; }

        /// <summary>Where it is based, as a country code, or null.</summary>
        public string CountryCode { get; }

        /// <summary>Its website, or null.</summary>
        public string Website { get; }

        /// <summary>True when it has been approved for use.</summary>
        public bool IsApproved { get; }

        /// <summary>True for the shipped demo manufacturer, whose name carries the demo label.</summary>
        public bool IsDemoData => DemoMark.IsOn(Name);
    }
}
