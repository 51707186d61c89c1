using System;

namespace BWICCompliance.Core.Ports.Platform
{
    /// <summary>
    /// The machine's own clock.
    /// </summary>
    public sealed class SystemClock : IClock
    {
        private SystemClock()
        {
        }

        /// <summary>The one instance; the clock holds no state.</summary>
        public static SystemClock Instance { get; } = new SystemClock();

        /// <inheritdoc/>
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
