/*
 * Describes one saved connection as a data contract, so DataContractSerializer can persist and
 * restore it; only members marked DataMember are written.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using Microsoft.Phone.Controls;

namespace XBMCRemote7.Utilities
{
    [DataContract]
    public class XbmcConnection
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String IpAddress { get; set; }

        [DataMember]
        public Int32 Port { get; set; }

        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String Password { get; set; }

        /// <summary>
        /// Marked DataMember like the connection details, so this flag is saved and restored along
        /// with them.
        /// </summary>
        [DataMember]
        public Boolean FirstTimeCacheComplete { get; set; }
    }
}
