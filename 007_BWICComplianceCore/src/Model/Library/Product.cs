namespace BWICCompliance.Core.Model.Library {
    /// <summary>A manufacturer's product that tested systems are built from: a collar, a sealant, a wrap.</summary>
    public sealed class Product {
        /// <param name="id">The product's id, unique within the library.</param>
        /// <param name="manufacturerId">The id of the manufacturer that makes it.</param>
        /// <param name="name">The name a person reads.</param>
        /// <param name="productCode">The manufacturer's code for it.</param>
        /// <param name="productForm">What form it takes, such as "Collar" or "Sealant".</param>
        /// <param name="technicalDataUrl">Where its technical data can be read.</param>
        /// <param name="isExtracted">True when its details were read out of a document by software.</param>
        public Product(
            string id, string manufacturerId, string name, string productCode, string productForm,
            string technicalDataUrl, bool isExtracted) {
            Id = id;
            ManufacturerId = manufacturerId;
            Name = name;
            ProductCode = productCode;
            ProductForm = productForm;
            TechnicalDataUrl = technicalDataUrl;
            IsExtracted = isExtracted;
        }

        /// <summary>The product's id, unique within the library.</summary>
        public string Id { get; }

        /// <summary>The id of the manufacturer that makes it.</summary>
        public string ManufacturerId { get; }

        /// <summary>The name a person reads.</summary>
        public string Name { get; }

        /// <summary>The manufacturer's code for it, or null.</summary>
        public string ProductCode { get; }

        /// <summary>What form it takes, or null.</summary>
        public string ProductForm { get; }

        /// <summary>Where its technical data can be read, or null.</summary>
        public string TechnicalDataUrl { get; }

        /// <summary>True when its details were read out of a document by software.</summary>
        public bool IsExtracted { get; }

        /// <summary>True for a shipped demo product, whose name carries the demo label.</summary>
        public bool IsDemoData => DemoMark.IsOn(Name);
    }
}
