/*
 * Supplies the authentication, REST and other server addresses for a WkContext, read from a
 * configuration server and held until the context changes. Each getter goes through Read, which
 * calls RefreshUri when the stored context differs from the requested one or the wanted value is
 * still null. RefreshUri tries the remembered configuration server first, then those of the
 * program's configuration. It applies the first usable answer with Apply, then remembers that
 * server and records the context.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// The server addresses of a user's firm, read from the configuration server and kept until the context changes.
    /// </summary>
    public class RestUriEnvironment : IRestUriEnvironment
    {
        public const string LoggedAuthorityEndpointKey = "LoggedAuthorityEndpoint";

        private static readonly WkContextComparer Comparer = new WkContextComparer();
        /// <summary>
        /// Static, so one instance's refresh marks the context as current for all; another instance
        /// still refreshes on its first read because its own fields are null.
        /// </summary>
        private static WkContext context;

        private readonly IStatePersister _statePersister;
        private string _authenticationBaseUri;
        private string _restBaseUri;
        private string _kleosVersion;
        private string _kleosDownload;
        private string _kleosServerDownload;
        private string _officeAddinBffUrl;

        public RestUriEnvironment(IStatePersister statePersister)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// The configuration servers of the program's configuration, the default one first.
        /// </summary>
        public IEnumerable<string> ConfigurationBaseUris()
        {
            // A missing section, or one that is not a List<IKleosEnvironment>, gives an empty
            // list.
            List<IKleosEnvironment> environments = ConfigurationManager.GetSection(EnvironmentSSection.SectionName) as List<IKleosEnvironment>;
            if (environments == null)
            {
                return Enumerable.Empty<string>();
            }
            // Default environments come first; OrderByDescending is stable, so the rest keep their
            // configured order.
            return environments.OrderByDescending(e => e.IsDefault).Select(e => e.Uri).ToList();
        }

        public Task<string> AuthenticationBaseUri(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _authenticationBaseUri, context, cancellationToken);
        }

        public Task<string> RestBaseUri(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _restBaseUri, context, cancellationToken);
        }

        public Task<string> KleosVersion(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _kleosVersion, context, cancellationToken);
        }

        public Task<string> KleosDownload(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _kleosDownload, context, cancellationToken);
        }

        public Task<string> KleosServerDownload(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _kleosServerDownload, context, cancellationToken);
        }

        public Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken)
        {
            return Read(() => _officeAddinBffUrl, context, cancellationToken);
        }

        /// <summary>
        /// Reads the configuration for the context's site from the configuration server the user signed in
        /// against, or else from those of the program's configuration, the first that answers.
        /// </summary>
        public async Task RefreshUri(WkContext context, CancellationToken cancellationToken)
        {
            try
            {
                List<string> baseUris = new List<string>();
                // The server of the last successful refresh is tried before any other.
                string logged = _statePersister.Load<string>(LoggedAuthorityEndpointKey);
                if (!string.IsNullOrEmpty(logged))
                {
                    baseUris.Add(logged);
                }
                // Empty entries and a repeat of the remembered server are left out, so no server
                // is asked twice.
                baseUris.AddRange(ConfigurationBaseUris().Where(u => !string.IsNullOrEmpty(u) && u != logged));
                if (baseUris.Count == 0)
                {
                    throw new InvalidOperationException("No configuration server is configured.");
                }

                System.Exception lastFailure = null;
                foreach (string baseUri in baseUris)
                {
                    // Cancellation is checked between servers; the filter below lets
                    // OperationCanceledException leave the loop instead of moving on, and the
                    // outer catch then wraps it too.
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        // A null context or null Site gives configuration?site= with an empty
                        // value.
                        string url = RestApiRoutes.Combine(baseUri, RestApiRoutes.Format(RestApiRoutes.Configuration, context?.Site));
                        Dictionary<string, string> configuration = await BaseProvider.GetAsyncRequest<Dictionary<string, string>>(BaseProvider.Client, url, cancellationToken, null).ConfigureAwait(false);
                        // Apply runs before the server is saved and the context recorded, so an
                        // answer lacking the authority or REST key counts as this server failing,
                        // and the next one is tried.
                        Apply(configuration);
                        _statePersister.save(baseUri, LoggedAuthorityEndpointKey);
                        RestUriEnvironment.context = context;
                        return;
                    }
                    catch (System.Exception ex) when (!(ex is OperationCanceledException))
                    {
                        lastFailure = ex;
                    }
                }
                // Reached only when every server failed, so lastFailure holds the last server's
                // exception.
                throw lastFailure;
            }
            catch (System.Exception ex)
            {
                // Every failure, including the no-server case, reaches callers as
                // InvalidConfigurationExcepiton with the cause as inner exception.
                throw new InvalidConfigurationExcepiton("The configuration of the servers could not be read: " + ex.Message, ex);
            }
        }

        private void Apply(IDictionary<string, string> configuration)
        {
            string authority;
            string rest;
            if (configuration == null
                || !configuration.TryGetValue(Constants.AUTHORITY_URI_KEY, out authority)
                || !configuration.TryGetValue(Constants.BASEADDRESS_URI_KEY, out rest))
            {
                throw new InvalidOperationException("The configuration names no authentication or REST server.");
            }
            // The authority keeps one trailing slash for appending the token and authorize routes;
            // the REST base loses every trailing slash, so api// becomes api.
            _authenticationBaseUri = authority.EndsWith("/") ? authority : authority + "/";
            _restBaseUri = rest.TrimEnd('/');
            // These keys are optional and stay null when absent.
            _kleosVersion = ValueOf(configuration, Constants.KFO_VERSION_KEY);
            _kleosDownload = ValueOf(configuration, Constants.KFO_DOWNLOAD_KEY);
            _kleosServerDownload = ValueOf(configuration, Constants.KFO_DOWNLOAD_SERVER_KEY);
            _officeAddinBffUrl = ValueOf(configuration, Constants.KOBFF_HOSTNAME_KEY);
        }

        private static string ValueOf(IDictionary<string, string> configuration, string key)
        {
            string value;
            return configuration.TryGetValue(key, out value) ? value : null;
        }

        private async Task<string> Read(Func<string> field, WkContext context, CancellationToken cancellationToken)
        {
            // A context that differs under WkContextComparer, or a value still null, triggers a
            // full refresh; a value the configuration lacks stays null and is asked for again on
            // each read.
            if (!Comparer.Equals(RestUriEnvironment.context, context) || field() == null)
            {
                await RefreshUri(context, cancellationToken).ConfigureAwait(false);
            }
            return field();
        }
    }
}
