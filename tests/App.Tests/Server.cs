/*
 * Reads back over HTTP the registrations the test server has recorded, and supplies a minimal
 * network interface that reports a chosen type and is always up.
 */
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;

namespace App.Tests
{
    /// <summary>
    /// What the server stand-in received, and network interfaces a test can give the machine.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// This blocks on Result so a synchronous test can use it, and it parses the whole response
        /// body as one JSON array.
        /// </summary>
        public static JArray Registrations() =>
            JArray.Parse(new HttpClient().GetStringAsync("https://testpromise.vendor.example/stub/registrations").Result);

        /// <summary>
        /// Last throws when no registration exists, and the cast throws when the last element is
        /// not a JSON object.
        /// </summary>
        public static JObject LastRegistration() => (JObject)Registrations().Last();

        /// <summary>
        /// Only the type and the status are overridden, so every other NetworkInterface member
        /// keeps the base class's behaviour.
        /// </summary>
        public class Interface : NetworkInterface
        {
            private readonly NetworkInterfaceType type;

            public Interface(NetworkInterfaceType type)
            {
                this.type = type;
            }

            public override NetworkInterfaceType NetworkInterfaceType => type;

            public override OperationalStatus OperationalStatus => OperationalStatus.Up;
        }
    }
}
