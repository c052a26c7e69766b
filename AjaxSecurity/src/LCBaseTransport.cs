using Crestron.RAD.Common.Transports;

namespace AjaxSecurity {
    /// <summary>
    /// Fills the framework's transport contract only; the driver connects on its own, so these
    /// members never do anything.
    /// </summary>
    public class LCBaseTransport : ATransportDriver {

        #region ATransportDriver

        public override void SendMethod(string message, object[] paramaters) {
            // does nothing because we connect directly, not through a transport object
        }

        public override void Start() {
            // does nothing because we connect and disconnect directly, not through a transport object
        }

        public override void Stop() {
            // does nothing because we connect and disconnect directly, not through a transport object
        }

        #endregion
    }
}
