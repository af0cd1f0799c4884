using System.Collections.Generic;

namespace Poller
{
    /// <summary>Container Class to hold one monitored server and what is polled on it
    /// </summary>
    public class ServerInfo
    {
        protected string serverName = "";
        protected string serverDisplayName = "";
        protected string accessDomain = "";
        protected string accessUsername = "";
        protected string accessPassword = "";
        protected List<string> polledDrives = new List<string>();
        protected List<ServiceDetails> polledServices = new List<ServiceDetails>();
        protected List<string> polledProcesses = new List<string>();

        /// <summary>Hostname or IP address of the server
        /// </summary>
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        /// <summary>Friendly name shown instead of the hostname, "" if none
        /// </summary>
        public string ServerDisplayName
        {
            get { return serverDisplayName; }
            set { serverDisplayName = value; }
        }

        /// <summary>Domain of the login account, "" if none
        /// </summary>
        public string AccessDomain
        {
            get { return accessDomain; }
            set { accessDomain = value; }
        }

        /// <summary>Username of the login account, "" for the current user
        /// </summary>
        public string AccessUsername
        {
            get { return accessUsername; }
            set { accessUsername = value; }
        }

        /// <summary>Password of the login account, held in memory as plain text
        /// </summary>
        public string AccessPassword
        {
            get { return accessPassword; }
            set { accessPassword = value; }
        }

        /// <summary>Drive letters to poll, for example "C"
        /// </summary>
        public List<string> PolledDrives
        {
            get { return polledDrives; }
        }

        /// <summary>Services to poll
        /// </summary>
        public List<ServiceDetails> PolledServices
        {
            get { return polledServices; }
        }

        /// <summary>Process names to poll, for example "explorer.exe"
        /// </summary>
        public List<string> PolledProcesses
        {
            get { return polledProcesses; }
        }
    }
}
