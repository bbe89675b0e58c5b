/*
 * Calls the REST API for appointments and tasks through the base service. Reads of types, states,
 * members and owners go through GetAsync with caching on. Each cached answer is filed under the
 * name of the method that asked for it, so RemoveEntryFromChache with that name drops it.
 * Creations go through PostWKAsync, which returns the content of the server's WKResponse and
 * throws WKResponseException when the server reports a failure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Appointments and tasks on a case, their types and the people they can be given to.
    /// </summary>
    public class ActivityService : BaseAuthenticationService, IActivityService
    {
        /// <summary>
        /// Both dependencies go to the base service, which uses them to find the signed-in user and
        /// the REST addresses.
        /// </summary>
        public ActivityService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<AppointmentTypeInfos> GetAppointmentTypes(CancellationToken cancellationToken)
        {
            // The cache group is "GetAppointmentTypes", the caller's member name; answers stay
            // cached for up to fifteen minutes.
            return GetAsync<AppointmentTypeInfos>(RestApiRoutes.AppointmentTypes, cancellationToken, useCache: true);
        }

        public Task<bool> CreateAppointment(AppointmentData appointment, CancellationToken cancellationToken)
        {
            // The bool is the Content of the server's WKResponse; an unsuccessful response throws
            // rather than returning false.
            return PostWKAsync<bool>(RestApiRoutes.Appointments, appointment, cancellationToken);
        }

        public Task<IEnumerable<OfficeMemberInfo>> GetOfficeMembers(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<OfficeMemberInfo>>(RestApiRoutes.OfficeMembers, cancellationToken, useCache: true);
        }

        public Task<TaskTypeInfos> GetTaskTypes(CancellationToken cancellationToken)
        {
            return GetAsync<TaskTypeInfos>(RestApiRoutes.TaskTypes, cancellationToken, useCache: true);
        }

        public Task<IEnumerable<TaskState>> GetTaskStates(CancellationToken cancellationToken)
        {
            return GetAsync<IEnumerable<TaskState>>(RestApiRoutes.TaskStates, cancellationToken, useCache: true);
        }

        public Task<bool> CreateTask(TaskData task, CancellationToken cancellationToken)
        {
            return PostWKAsync<bool>(RestApiRoutes.Tasks, task, cancellationToken);
        }

        public Task<ActivityOwnersInfos> GetActivityOwners(CancellationToken cancellationToken)
        {
            // This route and the one below return the same type, but their answers are cached
            // under separate keys and groups.
            return GetAsync<ActivityOwnersInfos>(RestApiRoutes.ActivityOwners, cancellationToken, useCache: true);
        }

        public Task<ActivityOwnersInfos> GetActivityOwnersforBookActivityandFollowUp(CancellationToken cancellationToken)
        {
            // Cached under the group "GetActivityOwnersforBookActivityandFollowUp", so dropping
            // "GetActivityOwners" leaves this answer in place.
            return GetAsync<ActivityOwnersInfos>(RestApiRoutes.BookingOwners, cancellationToken, useCache: true);
        }
    }
}
