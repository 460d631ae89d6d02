// Small working replacement for the maker's discovery library, which can't be had: it builds a
// real WCF client channel to the service valueB at the base address valueA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // The contract requires a session, which TCP gives. The encoding is text, as Mono's
            // binary one mixes up the dictionaries of sessions that answer at the same time.
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(), new TcpTransportBindingElement());
            var factory = new ChannelFactory<T>(binding, new EndpointAddress(valueA.TrimEnd('/') + "/" + valueB));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = (T)new ChannelProxy(factory.CreateChannel()).GetTransparentProxy();
        }

        /// <summary>
        /// Mono's channel reports a connection that the server has closed as an IOException, or as
        /// a TimeoutException at once, and stays Opened. This proxy does what .NET Framework does
        /// there: it raises a CommunicationException and the channel is Faulted from then on, so
        /// its State says so and Close throws. A TimeoutException after the whole timeout stays.
        /// </summary>
        private class ChannelProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly object channel;
            private bool faulted;

            public ChannelProxy(object channel) : base(typeof(T))
            {
                this.channel = channel;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                DateTime start = DateTime.Now;
                if (faulted && call.MethodName == "get_State")
                    return new ReturnMessage(CommunicationState.Faulted, args, args.Length, call.LogicalCallContext, call);
                if (faulted && call.MethodName == "Close")
                {
                    ((ICommunicationObject)channel).Abort();
                    return new ReturnMessage(new CommunicationObjectFaultedException("The channel is Faulted"), call);
                }
                try
                {
                    object ret = call.MethodBase.Invoke(channel, args);
                    return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    Exception error = e.InnerException;
                    if (error is IOException || error is TimeoutException && DateTime.Now - start < ((IContextChannel)channel).OperationTimeout)
                    {
                        faulted = true;
                        error = new CommunicationException(error.Message, error);
                    }
                    return new ReturnMessage(error, call);
                }
            }
        }
    }

    /// <summary>
    /// Mono's message formatter does not hand an operation's ServiceKnownTypes to the serializer,
    /// so an object[] inside an object slot fails there. This behavior passes them, as .NET
    /// Framework does; client and stand-in server both apply it to the contract.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
