/*
 * Contract for timesheets: listing the activity types, telling whether any of them is time based
 * or flat, saving an activity, and checking whether an activity exceeds a cap.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface ITimesheetService
    {
        Task<IList<TsActivityTypeInfo>> GetTSActivityTypes(CancellationToken cancellationToken);
        Task<bool> ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken cancellationToken);
        Task<bool> SaveTimesheetActivity(TimesheetInfo activity, CancellationToken cancellationToken);
        Task<bool> IsCapExceeded(TimesheetInfo activity, CancellationToken cancellationToken);
    }
}
