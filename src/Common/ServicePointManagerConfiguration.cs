/*
 * Sets process-wide ServicePointManager options through a chainable object: Ensure gives a fresh
 * instance and And returns the same one. The static flag keeps the certificate callback from being
 * added again on later calls.
 */
using System.Net;
using System.Net.Security;

namespace BellaTro.Ribbon.Common
{
    internal class ServicePointManagerConfiguration
    {
        private static bool _hasSubscriptionToServerCertificateValidationCallback;

        public ServicePointManagerConfiguration And => this;

        public static ServicePointManagerConfiguration Ensure => new ServicePointManagerConfiguration();

        public ServicePointManagerConfiguration RelaxedServerCertificateValidation()
        {
            if (_hasSubscriptionToServerCertificateValidationCallback)
            {
                return this;
            }

            // Accepts a server certificate only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            _hasSubscriptionToServerCertificateValidationCallback = true;
            return this;
        }

        public ServicePointManagerConfiguration Tls12()
        {
            // Replaces the process's protocol choice with TLS 1.1 and 1.2 together.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            return this;
        }
    }
}
