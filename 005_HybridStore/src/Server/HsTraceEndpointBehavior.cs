/*
 * Attaches, on the client side only, a message inspector that writes every outgoing request to
 * System.Diagnostics.Trace. ApplyClientBehavior is the only hook that does anything; the dispatch,
 * binding-parameter and validation hooks are empty, so a service endpoint using this behavior gets
 * no inspection. The inspector returns a fixed string as correlation state, and the reply hooks
 * that receive it are empty.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Schema;
using System.Diagnostics;
using HybridStore.API.Config;

namespace HybridStore.Server
{
    public class HsTraceEndpointBehavior : IEndpointBehavior
    {
        public class HsTraceMessageInspector : IClientMessageInspector, IDispatchMessageInspector
        {
            public void AfterReceiveReply(ref Message reply, object correlationState)
            {
            }

            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                // Writes the message's string form to every registered trace listener before the
                // request is sent.
                Trace.WriteLine(request.ToString());
                return "SchemaValidationMessageInspector";
            }

            /// <summary>
            /// On the dispatch side this hook only runs if ApplyDispatchBehavior registers the
            /// inspector, which it does not.
            /// </summary>
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                return "SchemaValidationMessageInspector";
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }
        }

        public void AddBindingParameters(ServiceEndpoint serviceEndpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint serviceEndpoint, ClientRuntime behavior)
        {
            behavior.ClientMessageInspectors.Add(
                new HsTraceMessageInspector());
        }

        public void ApplyDispatchBehavior(ServiceEndpoint serviceEndpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint serviceEndpoint)
        {
        }
    }
}
