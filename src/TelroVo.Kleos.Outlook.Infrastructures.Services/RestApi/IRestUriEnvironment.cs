/*
 * Resolves server base addresses: the configuration addresses without a user, and, asynchronously
 * for a given WkContext, the authentication, REST, download, version and Office add-in addresses.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The addresses of the firm's servers, as the configuration server gives them for a user.
    /// </summary>
    public interface IRestUriEnvironment
    {
        /// <summary>
        /// The only member that is synchronous and takes no context.
        /// </summary>
        IEnumerable<string> ConfigurationBaseUris();
        Task<string> AuthenticationBaseUri(WkContext context, CancellationToken cancellationToken);
        Task<string> RestBaseUri(WkContext context, CancellationToken cancellationToken);
        Task<string> KleosVersion(WkContext context, CancellationToken cancellationToken);
        Task<string> KleosDownload(WkContext context, CancellationToken cancellationToken);
        Task<string> KleosServerDownload(WkContext context, CancellationToken cancellationToken);
        Task RefreshUri(WkContext context, CancellationToken cancellationToken);
        Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken);
    }
}
