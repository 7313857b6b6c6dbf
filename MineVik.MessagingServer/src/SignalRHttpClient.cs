using MineVik.MessagingServer.Models;
using Microsoft.AspNet.SignalR.Client.Http;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MineVik.MessagingServer
{
    //We needed to customize the default HTTP client (see reference information below) 
    //  so that we could do some custom server certificate validation. Since we are 
    //  using a self-signed "internal" certificate for our Self Host, we need to 
    //  validate a little differently in order to use HTTPS/SSL.
    //  http://www.asp.net/signalr/overview/guide-to-the-api/mapping-users-to-connections#customizingconnection
    internal class SignalRHttpClient : DefaultHttpClient
    {
        /// <summary>
        /// Server certificate validation callback supplied by the caller.
        /// </summary>
        private readonly RemoteCertificateValidationCallback _serverCertificateValidationCallback;

        /// <summary>
        /// Create an http client instance.
        /// </summary>
        public SignalRHttpClient() : this(null)
        {
        }

        /// <summary>
        /// Create an http client instance with client-side validation callback.
        /// </summary>
        /// <param name="serverCertificateValidationCallback">The callback of certificate validation.</param>
        public SignalRHttpClient(
            RemoteCertificateValidationCallback serverCertificateValidationCallback)
        {
            _serverCertificateValidationCallback = serverCertificateValidationCallback;
        }

        /// <summary>
        /// Customized HTTP messaging handler.
        /// </summary>
        /// <returns>The message handler.</returns>
        protected override HttpMessageHandler CreateHandler()
        {
            var handler = base.CreateHandler() as HttpClientHandler;

            handler.ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
            {
                //https://learn.microsoft.com/en-us/dotnet/api/system.net.servicepoint.servercertificatevalidationcallback?view=net-7.0

                // Use the caller-supplied validation callback when one was given.
                if (_serverCertificateValidationCallback != null)
                {
                    return _serverCertificateValidationCallback(sender, cert, chain, sslPolicyErrors);
                }

                // If the certificate is a valid, signed certificate, return true.
                if (sslPolicyErrors.Equals(SslPolicyErrors.None))
                {
                    return true;
                }
                //If the chain is trusted and only the name differs, accept our self-host certificate by its issuer.
                if (sslPolicyErrors.Equals(SslPolicyErrors.RemoteCertificateNameMismatch))
                {
                    var srvName = string.Format("{0}-{1}", "MisarioMessagingServerSelfHost", Settings.MessagingServerCertUri); //The expected name for the cert in the form "subject (CNAME)" (e.g. MisarioMessagingServerSelfHost-https://*:5023/)
                    var srvIssuer = "CN=" + srvName + "-CA"; //The expected issuer for the cert (e.g. CN=MisarioMessagingServerSelfHost-https://*:5023/-CA)
                    var result = cert.Issuer.Equals(srvIssuer); //Check to see if the subject of the trusted CA root cert matches our internal root cert
                    return result;
                }

                return false;
            };

            return handler;
        }
    }
}
