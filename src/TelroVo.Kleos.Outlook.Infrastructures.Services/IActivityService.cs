/*
 * Contract for appointments and tasks: reading the appointment and task types, task states, office
 * members and activity owners, and creating appointments and tasks. Every call is asynchronous and
 * takes a CancellationToken; there are two owner lists, the second for booking activities and
 * follow-ups.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IActivityService
    {
        Task<AppointmentTypeInfos> GetAppointmentTypes(CancellationToken cancellationToken);
        Task<bool> CreateAppointment(AppointmentData appointment, CancellationToken cancellationToken);
        Task<IEnumerable<OfficeMemberInfo>> GetOfficeMembers(CancellationToken cancellationToken);
        Task<TaskTypeInfos> GetTaskTypes(CancellationToken cancellationToken);
        Task<IEnumerable<TaskState>> GetTaskStates(CancellationToken cancellationToken);
        Task<bool> CreateTask(TaskData task, CancellationToken cancellationToken);
        Task<ActivityOwnersInfos> GetActivityOwners(CancellationToken cancellationToken);
        Task<ActivityOwnersInfos> GetActivityOwnersforBookActivityandFollowUp(CancellationToken cancellationToken);
    }
}
