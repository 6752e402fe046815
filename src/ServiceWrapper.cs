namespace KactusDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Xml;

    /// <summary>
    /// Builds a sessionful net.tcp client channel of T for the app server at host and port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name)));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint.Contract);
            this.Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }

    /// <summary>
    /// Hands each operation's declared known types to its DataContractSerializer, which Mono's
    /// formatter for synchronous operations does not do by itself.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Replaces the serializer behaviour of every operation of the contract, on a client
        /// factory or a service endpoint alike.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.WithOperationTypes(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.WithOperationTypes(knownTypes));
        }

        private IList<Type> WithOperationTypes(IList<Type> knownTypes)
        {
            List<Type> types = new List<Type>(knownTypes);
            foreach (Type type in this.operation.KnownTypes)
            {
                if (!types.Contains(type))
                {
                    types.Add(type);
                }
            }
            return types;
        }
    }
}
