// Stand-in for the Crestron RAD transports (Crestron.RAD.Common.Transports): the contract a driver's
// transport fills.
namespace Crestron.RAD.Common.Transports
{
    public interface ISerialTransport
    {
        void SendMethod(string message, object[] paramaters);
        void Start();
        void Stop();
    }

    public abstract class ATransportDriver : ISerialTransport
    {
        public abstract void SendMethod(string message, object[] paramaters);
        public abstract void Start();
        public abstract void Stop();
    }
}
