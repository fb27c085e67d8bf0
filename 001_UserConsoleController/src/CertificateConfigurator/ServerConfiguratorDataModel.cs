/*
 * Holds the state that the configuration provider loads and persists: the certificate groups, the
 * management server address with its override, and the UI culture. It exposes that state through
 * several query and command interfaces. The setters only change this state. Registration posts
 * each endpoint of the chosen groups to the management server through one shared HttpClient,
 * builds addresses from this PC's host name, and stops at the first endpoint that is refused or
 * unreachable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using VideoOS.Common.EnvironmentServices;
using VideoOS.ServerConfigurator.CertificateRegistration;
using VideoOS.ServerConfigurator.CertificateUtilities;
using VideoOS.ServerConfigurator.Interfaces;

namespace VideoOS.ServerConfigurator.CertificateConfigurator
{
    /// <summary>
    /// The certificate groups, the management server and the settings of this PC, and the actions on them.
    /// </summary>
    public class ServerConfiguratorDataModel : IApplicationSettingsQueryModel, IServerCertificateQueryModel, IClientRegistrationQueryModel, ICertificateCmdModel, IDisposable
    {
        private readonly ILogger _logger;
        private readonly CertificateProvider _certificateProvider;
        private readonly DnsService _dnsService;
        /// <summary>
        /// Filled only by AddCertificateGroup; duplicate ids are accepted, and a lookup by id takes
        /// the first match.
        /// </summary>
        private readonly List<CertificateGroup> _certificateGroups = new List<CertificateGroup>();
        /// <summary>
        /// One client for every post, released in Dispose.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Used only when the local management server is not in use; null makes registration return
        /// ManagementServerNotAvailable.
        /// </summary>
        private Uri _managementServer;
        private bool _overrideLocalManagementServer;
        /// <summary>
        /// Sets the scheme of the local server address during registration; it does not change a
        /// stored address.
        /// </summary>
        private bool _preferHttps;

        public ServerConfiguratorDataModel(ILogger logger, CertificateProvider certificateProvider, DnsService dnsService)
        {
            _logger = logger;
            _certificateProvider = certificateProvider;
            _dnsService = dnsService;
        }

        public CultureInfo ApplicationUICulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Gets or sets whether the management server is installed on this PC.
        /// </summary>
        public bool LocalManagementServer { get; set; }

        /// <summary>
        /// Asked again on every read.
        /// </summary>
        public string HostName => _dnsService.GetHostName();

        public IEnumerable<CertificateGroup> CertificateGroups => _certificateGroups;

        public void AddCertificateGroup(CertificateGroup certificateGroup)
        {
            _certificateGroups.Add(certificateGroup);
        }

        /// <summary>
        /// Example: with LocalManagementServer true and no override this is true; setting the
        /// override makes it false, so the stored address is used.
        /// </summary>
        public bool UseLocalManagementServer()
        {
            return LocalManagementServer && !_overrideLocalManagementServer;
        }

        public Uri GetManagementServer(bool preferHttps)
        {
            return UseLocalManagementServer()
                ? new UriBuilder(preferHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, HostName).Uri
                : _managementServer;
        }

        public void SetManagementServer(Uri managementServerAddress)
        {
            _managementServer = managementServerAddress;
        }

        public void SetOverrideLocalManagementServer(bool overrideLocalManagementServer)
        {
            _overrideLocalManagementServer = overrideLocalManagementServer;
        }

        public void SetPreferredSecureState(bool preferHttps)
        {
            _preferHttps = preferHttps;
        }

        public void SetCertificate(string thumbprint, Guid groupId)
        {
            // The group is looked up first, so an unknown id throws KeyNotFoundException before
            // the thumbprint is checked.
            var certificateGroup = GetCertificateGroup(groupId);
            // A null thumbprint clears the certificate without a store lookup; other thumbprints
            // are matched case-insensitively.
            if (thumbprint != null && _certificateProvider.GetCertificate(thumbprint) == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"No certificate with the thumbprint {thumbprint} was found."));
            }

            certificateGroup.Thumbprint = thumbprint;
        }

        public void SetUseEncryption(bool useEncryption, Guid groupId)
        {
            GetCertificateGroup(groupId).UseEncryption = useEncryption;
        }

        public RegistrationResult ApplyCertificatesAndRegisterAllEndpointsInstalled(IProgress<string> progress)
        {
            return RegisterEndpoints(_certificateGroups, progress);
        }

        public RegistrationResult ApplyCertificatesAndRegisterAllEndpointsRelatedToGroup(Guid groupId, IProgress<string> progress)
        {
            return RegisterEndpoints(new[] { GetCertificateGroup(groupId) }, progress);
        }

        /// <summary>
        /// Same as ApplyCertificatesAndRegisterAllEndpointsInstalled; both register the endpoints
        /// of every group.
        /// </summary>
        public RegistrationResult RegisterAllEndpointsInstalled(IProgress<string> progress)
        {
            return RegisterEndpoints(_certificateGroups, progress);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private CertificateGroup GetCertificateGroup(Guid groupId)
        {
            return _certificateGroups.FirstOrDefault(g => g.Id == groupId)
                ?? throw new KeyNotFoundException(FormattableString.Invariant($"No certificate group with the ID {groupId} is installed on this PC."));
        }

        /// <summary>
        /// Posts each endpoint of the groups to the management server, with https when its group uses encryption.
        /// </summary>
        private RegistrationResult RegisterEndpoints(IEnumerable<CertificateGroup> certificateGroups, IProgress<string> progress)
        {
            // Resolved once per call, so every endpoint goes to the same server.
            var managementServer = GetManagementServer(_preferHttps);
            if (managementServer == null)
            {
                return new RegistrationResult(RegisterClientStatus.ManagementServerNotAvailable);
            }

            var hostName = HostName;
            foreach (var certificateGroup in certificateGroups)
            {
                // The scheme follows the group's flag at this moment.
                var scheme = certificateGroup.UseEncryption ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
                foreach (var endpoint in certificateGroup.Endpoints)
                {
                    var address = new UriBuilder(scheme, hostName, endpoint.Port, endpoint.Name + "/").Uri;
                    progress?.Report(address.ToString());
                    try
                    {
                        using (var content = new StringContent(FormattableString.Invariant($"{endpoint.Name}={address}")))
                        using (var response = _httpClient.PostAsync(new Uri(managementServer, "registration"), content).Result)
                        {
                            // A refusal ends the whole run; endpoints before it stay registered
                            // and later ones are not posted.
                            if (!response.IsSuccessStatusCode)
                            {
                                _logger.LogError(FormattableString.Invariant($"{managementServer} refused to register {address}: {response.StatusCode}"));
                                return new RegistrationResult(RegisterClientStatus.RegistrationRejected);
                            }
                        }
                    }
                    catch (AggregateException exception)
                    {
                        _logger.LogError(FormattableString.Invariant($"{managementServer} could not be reached: {exception.InnerException?.Message}"));
                        return new RegistrationResult(RegisterClientStatus.ManagementServerNotAvailable);
                    }

                    _logger.LogInfo(FormattableString.Invariant($"Registered {address} with {managementServer}"));
                }
            }

            // Also returned when the groups have no endpoints, since nothing was posted.
            return new RegistrationResult(RegisterClientStatus.RegistrationSucceeded);
        }
    }
}
