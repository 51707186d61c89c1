namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// What the software already makes of one material name, before anybody answers for it.
    /// </summary>
    public enum MaterialStanding
    {
        /// <summary>The name is read fully by the built-in rules; nothing needs recording.</summary>
        Recognised,

        /// <summary>The name is read, but only to something too general to match a tested system against.</summary>
        Incomplete,

        /// <summary>Nothing is read from the name.</summary>
        Unrecognised,

        /// <summary>The project has recorded what the name means.</summary>
        Mapped,

        /// <summary>The project has recorded that the name is not what the service is made of.</summary>
        NotTheServiceMaterial,

        /// <summary>The elements carry no material name at all, which only the model can fix.</summary>
        TooGeneral
    }
}
