using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using BWICCompliance.Core.Model.Licensing;
using BWICCompliance.Core.Ports.Platform;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Counts a Scan Model run against the licence's allowance before it starts, and gives the
    /// count back when the run then fails, so a scan that produced nothing does not cost a check.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The licence is asked first, so a run the licence refuses is never sent to be counted. Only a
    /// licence that counts checks is counted; one that does not meter them is granted without a
    /// call. A counted run needs the licence server's yes: a refusal or no answer at all refuses the
    /// run.
    /// </para>
    /// </remarks>
    public sealed class MeteredUsage
    {
        private readonly IEntitlementService _entitlements;
        private readonly IUsageConsumer _consumer;
        private readonly IAppLogger _logger;

        /// <summary>Creates the meter.</summary>
        /// <param name="entitlements">What the licence allows.</param>
        /// <param name="consumer">Counts uses against the allowance, and gives them back.</param>
        /// <param name="logger">Records each count and each give-back.</param>
        public MeteredUsage(IEntitlementService entitlements, IUsageConsumer consumer, IAppLogger logger)
        {
            _entitlements = entitlements ?? throw new ArgumentNullException(nameof(entitlements));
            _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
            _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForScope("Usage");
        }

        /// <summary>
        /// Asks for one Scan Model run on the project registered as <paramref name="projectId"/>.
        /// A granted run that then fails is given back with <see cref="ReleaseAsync"/>.
        /// </summary>
        public async Task<UsageGrant> ForScanAsync(string projectId, CancellationToken cancellationToken = default)
        {
            Permission permission = _entitlements.MayRunScan(projectId);
            if (!permission.IsAllowed)
            {
                return UsageGrant.Refused(permission);
            }

            // A licence that does not count checks has nothing to count against.
            if (!_entitlements.RemainingChecks().HasValue)
            {
                return UsageGrant.Unmetered(projectId);
            }

            string consumptionId = "scan-" + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            UsageAnswer answer = await _consumer
                .ConsumeAsync(UsageKind.Check, 1, projectId, consumptionId, false, cancellationToken)
                .ConfigureAwait(false);

            if (answer.IsGranted)
            {
                _logger.Info("Scan Model run counted as " + consumptionId + ".");
                return UsageGrant.Counted(projectId, consumptionId);
            }

            if (!answer.IsReachable)
            {
                _logger.Warn("Scan Model run not counted: the licence server could not be reached. " + answer.Message);
                return UsageGrant.Refused(Permission.Refused(
                    PermissionCause.NotConfirmed,
                    "Each Scan Model run on this licence is counted by the licence server before it starts, and the server could not be reached.",
                    "Check the connection to the internet and run Scan Model again. No check was used."));
            }

            _logger.Warn("Scan Model run refused by the licence server: " + answer.Cause + ". " + answer.Message);
            return UsageGrant.Refused(Permission.Refused(
                answer.Cause,
                string.IsNullOrWhiteSpace(answer.Message)
                    ? "The licence server did not allow this Scan Model run."
                    : answer.Message.Trim(),
                "Open Help to see what the licence allows, and use Refresh there if it has changed."));
        }

        /// <summary>
        /// Gives back a counted run that did not happen. Does nothing for a grant that counted
        /// nothing. Never throws: a give-back that fails is logged, so it cannot hide the failure
        /// that caused it.
        /// </summary>
        public async Task ReleaseAsync(UsageGrant grant, CancellationToken cancellationToken = default)
        {
            if (grant == null || !grant.IsGranted || !grant.IsMetered)
            {
                return;
            }

            try
            {
                UsageAnswer answer = await _consumer
                    .ConsumeAsync(UsageKind.Check, 1, grant.ProjectId, grant.ConsumptionId, true, cancellationToken)
                    .ConfigureAwait(false);

                if (answer.IsGranted)
                {
                    _logger.Info("Scan Model run " + grant.ConsumptionId + " given back.");
                }
                else
                {
                    _logger.Warn("Scan Model run " + grant.ConsumptionId + " could not be given back: " + answer.Message);
                }
            }
            catch (Exception exception)
            {
                _logger.Warn("Scan Model run " + grant.ConsumptionId + " could not be given back: " + exception.Message);
            }
        }
    }
}
