using System.Collections.Generic;

namespace DalviRo.Licensing
{
    /// <summary>The licence server's list of the machines activated on this licence.</summary>
    public sealed class DeviceListResponse
    {
        internal DeviceListResponse(
            bool success, string message, IReadOnlyList<ActivationInfo> devices = null, int? seats = null,
            int? activationsUsed = null, int? activationsAllowed = null, int? releasesLeft = null)
        {
            Success = success;
            Message = message;
            Devices = devices;
            Seats = seats;
            ActivationsUsed = activationsUsed;
            ActivationsAllowed = activationsAllowed;
            ReleasesLeft = releasesLeft;
        }

        /// <summary>Whether the server answered with the list.</summary>
        public bool Success { get; }

        /// <summary>The server's words, or why there is no list.</summary>
        public string Message { get; }

        /// <summary>The activations; null when the server listed none.</summary>
        public IReadOnlyList<ActivationInfo> Devices { get; }

        /// <summary>The named people the licence is for; null when not stated.</summary>
        public int? Seats { get; }

        /// <summary>Activations in use; null when not stated.</summary>
        public int? ActivationsUsed { get; }

        /// <summary>Activations allowed; null when not stated.</summary>
        public int? ActivationsAllowed { get; }

        /// <summary>Releases still allowed in the current twelve months; null when not stated.</summary>
        public int? ReleasesLeft { get; }
    }
}
