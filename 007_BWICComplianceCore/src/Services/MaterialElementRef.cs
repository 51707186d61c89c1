namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// One element behind a material name: its id, and the model it is in.
    /// </summary>
    public sealed class MaterialElementRef
    {
        public MaterialElementRef(long id, bool isLink, string? model)
        {
            Id = id;
            IsLink = isLink;
            Model = model ?? string.Empty;
        }

        /// <summary>The element's id in its own model.</summary>
        public long Id { get; }

        /// <summary>True when the element is in a linked model, so it cannot be selected by id in the open one.</summary>
        public bool IsLink { get; }

        /// <summary>The model's display name; empty when it has none.</summary>
        public string Model { get; }
    }
}
