using System;
using System.Collections.Generic;
using System.Globalization;
using BWICCompliance.UI.ViewModels;
using DalviRo.Licensing;

namespace BWICCompliance.Revit.Commands
{
    /// <summary>
    /// Shapes the licence client's reply into the window's snapshot, and its outcome into the line the user reads after a release. Kept apart from the
    /// window so each rule — which device is this one, when a list is read-only, the wording of a refusal — is checked without open windows.
    /// </summary>
    internal static class DeviceListPresenter
    {
        /// <summary>
        /// What the service returned, in the form the window shows. <paramref name="thisDeviceId"/> marks the machine the window is run on, so its releasable
        /// entry is not also offered as one to free.
        /// </summary>
        public static DeviceListSnapshot Snapshot(DeviceListResponse response, string thisDeviceId)
        {
            if (response == null) return DeviceListSnapshot.Failed("The list of devices could not be read.");
            // A failure with no message of its own still gets a readable line rather than a blank
            // one.
            if (!response.Success) return DeviceListSnapshot.Failed(string.IsNullOrWhiteSpace(response.Message) ? "The list of devices could not be read." : response.Message);

            var rows = new List<DeviceRow>();
            // A missing device list is read as empty, giving a successful snapshot with no rows.
            foreach (var activation in response.Devices ?? new List<ActivationInfo>())
            {
                // Entries with no device id are dropped, since the id is what a release is
                // addressed by.
                if (activation == null || string.IsNullOrWhiteSpace(activation.DeviceId)) continue;
                rows.Add(Row(activation, thisDeviceId));
            }
            return new DeviceListSnapshot(true, string.Empty, rows, Summary(response));
        }

        /// <summary>
        /// The outcome of one release, worded for the window's line. The service's own message is used as it was written there.
        /// </summary>
        public static ReleaseOutcome Outcome(ReleaseResult result)
        {
            return new ReleaseOutcome(result.Success, result.Message, result.ClearedThisMachine);
        }

        private static DeviceRow Row(ActivationInfo activation, string thisDeviceId)
        {
            // Ordinal comparison: device ids are matched exactly, with no culture or case folding.
            var thisMachine = string.Equals(activation.DeviceId, thisDeviceId, StringComparison.Ordinal);
            var named = !string.IsNullOrWhiteSpace(activation.MachineName);
            var name = named ? activation.MachineName.Trim() : "Unnamed machine";

            // The identifier joins the detail only where there is no name to say which machine it is.
            var detail = new List<string>();
            var activated = Day(activation.ActivatedAt);
            if (activated != null) detail.Add("Activated " + activated);
            if (!string.IsNullOrWhiteSpace(activation.PluginVersion)) detail.Add("Version " + activation.PluginVersion.Trim());
            if (!named) detail.Add(activation.DeviceId);

            // The two-space middle dot joins only the parts present, so a device with no date,
            // version or missing name gets an empty detail.
            return new DeviceRow(activation.DeviceId, name, string.Join("  ·  ", detail), thisMachine);
        }

        /// <summary>The entitlement line the window leads with; empty where the service has stated nothing of it.</summary>
        private static string Summary(DeviceListResponse response)
        {
            var parts = new List<string>();
            // A seat count of zero or less says nothing, so no seat sentence is added.
            if (response.Seats is int seats && seats > 0) parts.Add(seats == 1 ? "This licence is for one named person." : "This licence is for " + Count(seats) + " named people.");

            var used = response.ActivationsUsed ?? 0;
            // The activation sentence is always present, with a missing used count shown as 0;
            // without a ceiling it reads, for example, "Using 3 activations."
            parts.Add(response.ActivationsAllowed is int allowed ? "Using " + Count(used) + " of " + Count(allowed) + " activations." : used == 1 ? "Using one activation." : "Using " + Count(used) + " activations.");

            // Zero or a negative count both read as every release used.
            if (response.ReleasesLeft is int releasesLeft)
                parts.Add(releasesLeft <= 0
                    ? "You have used every release allowed in twelve months — write to support@vendor.example and we will free the rest."
                    : releasesLeft == 1 ? "You can free one more this year." : "You can free " + Count(releasesLeft) + " more this year.");

            return string.Join(" ", parts);
        }

        private static string Day(string moment)
        {
            if (string.IsNullOrWhiteSpace(moment)) return null;
            // A timestamp that does not parse leaves the date out of the detail rather than
            // failing the row.
            if (!DateTimeOffset.TryParse(moment, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)) return null;
            // Shown as a local calendar day in invariant form, for example "3 March 2025".
            return parsed.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.InvariantCulture);
        }

        private static string Count(int value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
