/*
 * Reads firm option values from the REST API, either one key through a GET with the key escaped
 * into the path, or many keys at once posted as a list and answered as a key-to-value dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The firm's options, read by key.
    /// </summary>
    public class OptionService : BaseAuthenticationService, IOptionService
    {
        public OptionService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister, restUriEnvironment)
        {
        }

        public Task<string> GetOptionValueByKey(string optionKey, CancellationToken cancellationToken)
        {
            // Only the single-key read asks for the cache; the bulk read below always posts.
            return GetAsync<string>(RestApiRoutes.Format(RestApiRoutes.Option, optionKey), cancellationToken, useCache: true);
        }

        public Task<IDictionary<string, string>> GetOptionsValueByKeys(IList<string> optionKeys, CancellationToken cancellationToken)
        {
            return PostAsync<IDictionary<string, string>>(RestApiRoutes.Options, optionKeys, cancellationToken);
        }
    }
}
