namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// The licence the session runs under, as one service: the entitlement service stands for it,
    /// so whatever is registered as the identity shares the entitlement's state.
    /// </summary>
    public interface ILicenceIdentity
    {
    }
}
