namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds the session-mode channel to the application server at
    /// net.tcp://valueA:valueB/{contract name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel that the factory creates for the contract T.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// valueA is the server's host and valueB its port.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
