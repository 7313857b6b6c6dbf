/*
 * Ties the shared SessionState to outgoing service messages. OceanWebServicesBehavior only stores
 * the state and leaves its endpoint hooks empty. OceanWebServicesInspector writes the session's
 * client ID and token into HTTP headers on each request it sees, and it writes each reply it
 * receives to debug output.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using MineVik.Utility;
using MineVik.Data.Ocean.Core;

namespace MineVik.Data.Ocean
{
    public class OceanWebServicesBehavior
    {
        #region Variables

        SessionState _SessionState;

        #endregion Variables

        #region Construction

        public OceanWebServicesBehavior(SessionState state)
        {
            _SessionState = state;
        }

        #endregion Construction

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {

        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }

    /// <summary>
    /// Reads the SessionState each time a request is sent, so a token changed after construction
    /// appears on later requests.
    /// </summary>
    public class OceanWebServicesInspector
    {
        #region Variables

        private SessionState _SessionState;

        #endregion Variables

        #region Construction

        public OceanWebServicesInspector(SessionState state)
        {
            _SessionState = state;
        }

        #endregion Construction

        /// <summary>
        /// Debug output only; the reply is not changed.
        /// </summary>
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            Debug.WriteLine("IClientMessageInspector.AfterReceiveReply called.");
            Debug.WriteLine("Message: {0}", reply.ToString());
        }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            Debug.WriteLine("IClientMessageInspector.BeforeSendRequest called.");
            var httpProp = new System.ServiceModel.Channels.HttpRequestMessageProperty();
            // The header names DOMO-ClientID and DOMO-Token carry the session identity the server
            // uses to match the request to its session.
            SessionState.SaveHeader(httpProp.Headers, "DOMO-ClientID", _SessionState.ClientID);
            SessionState.SaveHeader(httpProp.Headers, "DOMO-Token", _SessionState.Token);
            // Attached under HttpRequestMessageProperty.Name so the HTTP transport sends these
            // headers with the message.
            request.Properties.Add(System.ServiceModel.Channels.HttpRequestMessageProperty.Name, httpProp);
            // Returns null as the correlation state, and AfterReceiveReply does not use it.
            return null;
        }
    }
}
