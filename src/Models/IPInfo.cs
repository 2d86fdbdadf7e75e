using System.Collections.Generic;
using System.Linq;

namespace ObvoFen.Models
{
    /// <summary>
    /// Class represents the IP Address attributes extracted from the ARP command.
    /// </summary>
    public class IPInfo
    {
        /// <summary>
        /// Dictionary to hold supported IP address types on the machine
        /// </summary>
        private Dictionary<string, AddressType> addressTypes = new Dictionary<string, AddressType>(4) {
            { "dynamic",    AddressType.Dynamic },
            { "invalid",    AddressType.Invalid },
            { "static",     AddressType.Static  },
            { "unknown",    AddressType.Unknown }
        };

        /// <summary>
        /// Constructor to initialize member varaiables with the supplied arguments.
        /// </summary>
        /// <param name="macAddress">MAC Address belonging to the IP Address</param>
        /// <param name="ipAddress">IP Address</param>
        /// <param name="addressType">Type of IP Address</param>
        public IPInfo(string macAddress, string ipAddress, string addressType)
        {
            MacAddress = macAddress;
            IPAddress = ipAddress;
            // Type names are matched case-insensitively; any other text, including an empty one,
            // maps to Unknown. A null type throws.
            Type = addressTypes.ContainsKey(addressType.ToLower()) ? addressTypes[addressType.ToLower()] : addressTypes["unknown"];
        }

        /// <summary>
        /// MAC Address
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// IP Address
        /// </summary>
        public string IPAddress { get; private set; }

        /// <summary>
        /// Type of IP Address
        /// </summary>
        public AddressType Type { get; private set; }
    }
}
