/*
 * Reaches the REST API through the inherited base-class helpers. The activity types come from a
 * GET that asks the base class to cache its answer. ContainsTSActivityTypeTimeBasedOrFlat is built
 * on that same call. Saving an activity and testing it against the case cap each POST the same
 * TimesheetInfo to its own route and hand back the server's bool.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Timesheet activities booked on a case, and their types.
    /// </summary>
    public class TimesheetService : BaseAuthenticationService, ITimesheetService
    {
        public TimesheetService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<IList<TsActivityTypeInfo>> GetTSActivityTypes(CancellationToken cancellationToken)
        {
            return GetAsync<IList<TsActivityTypeInfo>>(RestApiRoutes.TsActivityTypes, cancellationToken, useCache: true);
        }

        /// <summary>
        /// Whether the user can book at all: some activity type is time based, or flat (billed through its items).
        /// </summary>
        public async Task<bool> ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken cancellationToken)
        {
            IList<TsActivityTypeInfo> types = await GetTSActivityTypes(cancellationToken).ConfigureAwait(false);
            // A null list counts as no bookable type. A type that is not time based qualifies only
            // with at least one billing item, so a flat type whose BillingItem is null or empty is
            // passed over.
            return types != null && types.Any(t => t.IsTimeBasedCategory || (t.BillingItem != null && t.BillingItem.Count > 0));
        }

        public Task<bool> SaveTimesheetActivity(TimesheetInfo activity, CancellationToken cancellationToken)
        {
            return PostWKAsync<bool>(RestApiRoutes.Timesheets, activity, cancellationToken);
        }

        public Task<bool> IsCapExceeded(TimesheetInfo activity, CancellationToken cancellationToken)
        {
            return PostWKAsync<bool>(RestApiRoutes.TimesheetCap, activity, cancellationToken);
        }
    }
}
