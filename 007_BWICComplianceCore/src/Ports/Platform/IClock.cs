using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// The time now, behind a port so that anything dated can be tested at a fixed time.
    /// </summary>
    public interface IClock
    {
        /// <summary>The current time, in UTC.</summary>
        DateTimeOffset UtcNow { get; }
    }
}
