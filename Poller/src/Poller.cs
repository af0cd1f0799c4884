/*
 * Polls remote Windows machines over WMI for three things: whether a named process is running,
 * whether a named service is running, and how much free space a logical drive has. It can also
 * list the processes, services and drives that are present. Each poller builds a ManagementScope
 * for the machine's root\cimv2 namespace and applies a username and password only when they are
 * non-empty. It then connects, runs a WQL query, and either stores the outcome in its own fields
 * or returns a list. Callers set Server, the credentials and the target name first, call DoPoll,
 * and then read the result properties. Connection and query failures surface as
 * UnableToPollException, empty results as ServiceNotFoundException or
 * DriveLetterNotFoundException, and a poller whose Disabled flag is set throws
 * PollerDisabledException.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Poller
{
    /// <summary>
    /// Exception thrown if a poller has been disabled
    /// </summary>
    public class PollerDisabledException : Exception
    {
        /// <summary>
        /// Each DoPoll below throws this as its first step when Disabled is true, before any
        /// connection is attempted, so the result fields keep their previous values.
        /// </summary>
        public PollerDisabledException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Exception throw if a drive letter is not found
    /// </summary>
    public class DriveLetterNotFoundException : Exception
    {
        /// <summary>
        /// DrivePoller throws this when the WQL query returns no rows: in DoPoll for an unknown
        /// letter, and in GetListOfDrives for an empty drive list.
        /// </summary>
        public DriveLetterNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Exception thrown if a server cannot be connected to or queried
    /// </summary>
    public class UnableToPollException : Exception
    {
        /// <summary>
        /// Used by every poller for connection and query failures. The original exception is either
        /// logged or folded into the message text; it is not kept as an inner exception.
        /// </summary>
        public UnableToPollException(string message) : base(message)
        {
        }
    }

    /// <summary>Container Class to hold all the user settings
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Defaults to true, so a fresh Settings object asks about running at startup.
        /// </summary>
        protected bool askForRunAtStartup = true;
        /// <summary>
        /// Backs MinutesBetweenPolls and defaults to 10. No range is enforced anywhere in this
        /// class.
        /// </summary>
        protected int minutes = 10;

        protected bool runInSystemTray;
        protected bool showNewUserTutorial = true;
        protected bool showSystrayNotification = true;

        /// <summary>Email Server settings
        /// </summary>
        protected string emailServer = "";

        /// <summary>
        /// Defaults to 25, the standard SMTP port.
        /// </summary>
        protected int emailPort = 25;
        protected string emailRecipient = "";
        protected string emailFrom = "";
        /// <summary>
        /// Authentication is off by default, and the username and password start empty.
        /// </summary>
        protected bool emailRequiresAuth = false;
        protected string emailUsername = "";
        protected string emailPassword = "";

        /// <summary>
        /// Check this setting to prompt the user to put the application
        /// in the system tray at startup
        /// </summary>
        public bool AskForRunAtStartup
        {
            get { return askForRunAtStartup; }
            set { askForRunAtStartup = value; }
        }

        /// <summary>
        /// Check this to automatically put the application in the sytem tray at startup
        /// </summary>
        public bool RunInSystemTray
        {
            get { return runInSystemTray; }
            set { runInSystemTray = value; }
        }

        /// <summary>The logger will contact all services once for each "time period".
        /// </summary>
        public int MinutesBetweenPolls
        {
            // The setter accepts any int, including zero or negative values, without validation.
            get { return minutes; }
            set { minutes = value; }
        }

        /// <summary>Should we display the new user tutorial on start up?
        /// </summary>
        public bool ShowNewUserTutorial
        {
            get { return showNewUserTutorial; }
            set { showNewUserTutorial = value; }
        }

        /// <summary>Should the application show a notification in the system tray every time it polls.
        /// </summary>
        public bool ShowSystrayNotification
        {
            get { return showSystrayNotification; }
            set { showSystrayNotification = value; }
        }

        /// <summary>Outgoing email server
        /// </summary>
        public string EmailServer
        {
            get { return emailServer; }
            set { emailServer = value; }
        }

        /// <summary>Outgoing email server's SMTP Port
        /// </summary>
        public int EmailPort
        {
            get { return emailPort; }
            set { emailPort = value; }
        }

        /// <summary>Email Recipient
        /// </summary>
        public string EmailRecipient
        {
            get { return emailRecipient; }
            set { emailRecipient = value; }
        }

        /// <summary>Alerts will be sent "from" this email address.
        /// </summary>
        public string EmailFrom
        {
            get { return emailFrom; }
            set { emailFrom = value; }
        }

        /// <summary>
        /// Stored independently of EmailUsername and EmailPassword; those fields keep their values
        /// whichever way this flag is set.
        /// </summary>
        public bool EmailRequiresAuth
        {
            get { return emailRequiresAuth; }
            set { emailRequiresAuth = value; }
        }

        public string EmailUsername
        {
            get { return emailUsername; }
            set { emailUsername = value; }
        }

        public string EmailPassword
        {
            get { return emailPassword; }
            set { emailPassword = value; }
        } // EmailPassword
    }

    /// <summary>
    /// Exception thrown if a windows service is not found on a machine
    /// </summary>
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Base of every poller. It holds only the target machine name, which each subclass places into
    /// the WMI path \\server\root\cimv2.
    /// </summary>
    public class Poller
    {
        protected string server_name;

        public string Server
        {
            get { return server_name; }
            set { server_name = value; }
        }

        /// <summary>
        /// The base version does nothing. Calling DoPoll on a plain Poller or LoginPoller changes
        /// no state and throws nothing; only the subclasses query anything.
        /// </summary>
        public virtual void DoPoll()
        {
            // Virtual method: Call to check current value
        }

        /// <summary>
        /// Escape a value for use inside a quoted WQL string literal
        /// </summary>
        protected static string EscapeWqlString(string value)
        {
            // Null passes straight through. When the result is concatenated into a query, C#
            // treats null as empty text, giving an empty quoted literal.
            if (value == null)
                return null;
            // Backslashes are doubled before quotes are escaped. In the reverse order, the
            // backslash added in front of each quote would itself be doubled. Example: O'Brien
            // becomes O\'Brien and C:\x becomes C:\\x.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }

    /// <summary>
    /// Adds credentials to the base poller. When both are empty strings, WMI connects as the
    /// identity of the current process.
    /// </summary>
    public class LoginPoller : Poller
    {
        // Can this credential log into the server?
        protected string username;

        /// <summary>
        /// Held as a plain string and copied into ConnectionOptions on each connection.
        /// </summary>
        protected string password;

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Test login credentials against machine
        /// </summary>
        /// <returns>True if login credentials are correct, false otherwise</returns>
        public bool TestLogin()
        {
            // A blank or whitespace-only server name returns false without attempting a
            // connection.
            if (server_name.Trim() == "")
                return false;

            // The same path shape is built by every method in this file: two backslashes, the
            // machine name, then the cimv2 namespace.
            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");
            // An empty username or password leaves that option unset, so it does not override the
            // default credentials.
            if (username != "")
                scope.Options.Username = username;
            if (password != "") scope.Options.Password = password;

            try
            {
                // Any failure, such as bad credentials, an unreachable host or a stopped RPC
                // service, is logged and reported as false. The caller cannot tell these causes
                // apart.
                scope.Connect();
            }
            catch (Exception e)
            {
                Utilities.LogError("Cannot log into server: " + e.Message, server_name);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Checks a single named process. After a successful DoPoll, ProcessStatus is true when at
    /// least one process with exactly ProcessName is running.
    /// </summary>
    public class ProcessPoller : LoginPoller
    {
        protected bool disabled;
        protected string processName = "";
        protected bool processStatus;

        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        /// <summary>
        /// Name of the process to check
        /// </summary>
        public string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }

        /// <summary>
        /// Status of process: true if running, false if not
        /// </summary>
        public bool ProcessStatus
        {
            get { return processStatus; }
            set { processStatus = value; }
        }

        /// <summary>
        /// Retrieve list of all processes currently running
        /// </summary>
        /// <returns>A list of type string</returns>
        public List<string> GetListOfProcesses()
        {
            // Filled with one entry per running process instance.
            List<string> retval = new List<string>();

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");

            // Check username and passwd
            if (this.username != "")
                scope.Options.Username = this.username;
            if (this.password != "")
                scope.Options.Password = this.password;

            // check login first
            try
            {
                // A connect failure is logged with its full exception text, then replaced by a
                // generic UnableToPollException.
                scope.Connect();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException(
                    "Error: Unable to Get List Of Processes. Check your credentials, and that the server's RPC server is running.");
            }
            ObjectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            try
            {
                // Only the Name column is requested. For Win32_Process this is the executable name
                // including its extension, for example notepad.exe.
                query = new ObjectQuery("SELECT Name FROM Win32_Process");
                searcher = new ManagementObjectSearcher(scope, query);
                queryCollection = searcher.Get();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Error: Unable to get list of processes. Check your credientials");
            }

            // An empty result throws ServiceNotFoundException even though processes are being
            // listed. This check comes before the null check, so a null collection falls through
            // to the next test.
            if (queryCollection != null && queryCollection.Count == 0)
            {
                throw new ServiceNotFoundException("No processes found on server " + server_name);
            }

            if (queryCollection == null)
            {
                // Reached only when the query yielded no collection at all, which is treated as a
                // credential or connection problem.
                Utilities.LogError("QueryCollection is null", server_name);
                throw new UnableToPollException("Error: Unable to get list of processes. Check your credientials");
            }

            try
            {
                foreach (ManagementObject process in queryCollection)
                {
                    // Several instances of one executable each add an entry, so the list can
                    // contain repeats. A null Name would make ToString throw, which becomes
                    // UnableToPollException below.
                    retval.Add((process["Name"]).ToString());
                }
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Unable to Poll: " + e.Message);
            }

            return retval;
        }

        public override void DoPoll()
        {
            // The disabled check comes first so that no remote connection is attempted for a
            // disabled poller.
            if (disabled)
            {
                throw new PollerDisabledException("Poller Disabled");
            }

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");

            // Check username and password
            if (username != "")
                scope.Options.Username = this.username;
            if (password != "") scope.Options.Password = this.password;

            // check login first
            try
            {
                // Unlike the query failure below, a connect failure here is not logged; only the
                // message is carried in the thrown exception.
                scope.Connect();
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to Poll Process - " + e.Message);
            }
            try
            {
                // The name is matched exactly and must include the extension as Win32_Process
                // reports it. Escaping keeps a quote in the name from ending the literal early.
                ObjectQuery query =
                    new ObjectQuery("SELECT * FROM Win32_Process WHERE Name = '" + EscapeWqlString(processName) +
                                    "'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection queryCollection = searcher.Get())
                {
                    // Zero matches means not running. Any positive count, such as three instances
                    // of the same executable, means running.
                    if (queryCollection.Count == 0)
                    {
                        processStatus = false;
                    }
                    else
                    {
                        processStatus = true;
                    }
                }
            }
            catch (Exception e)
            {
                // If the query fails, processStatus is left untouched, so it still holds the
                // result of the previous successful poll.
                Utilities.LogError("Unable to poll process: " + e.ToString(), server_name);
                throw new UnableToPollException("Error: Unable to Poll Process - " + e.Message);
            }
        }
    }

    /// <summary>
    /// Checks a Windows service by its short name. ServiceDisplayName is only stored here and plays
    /// no part in the query.
    /// </summary>
    public class ServicePoller : LoginPoller
    {
        protected bool disabled;
        protected string serviceDisplayName = "";
        protected string serviceName = "";

        protected bool serviceStatus;

        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        /// <summary>
        /// The display name, for example "Computer Browswer"
        /// </summary>
        public string ServiceDisplayName
        {
            get { return serviceDisplayName; }
            set { serviceDisplayName = value; }
        }

        /// <summary>
        /// The actual service name, for example "Browser"
        /// </summary>
        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        /// <summary>
        /// True if the service is running, false otherwise
        /// </summary>
        public bool ServiceStatus
        {
            get { return serviceStatus; }
            set { serviceStatus = value; }
        }

        public override void DoPoll()
        {
            if (disabled)
            {
                throw new PollerDisabledException("Poller Disabled");
            }

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");
            // Only the option assignments are guarded here; the connection itself is attempted in
            // the next block.
            try
            {
                // Use credentials, if any passed
                if (username != "")
                    scope.Options.Username = username;
                if (password != "")
                    scope.Options.Password = password;
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to Poll Service - " + e.Message);
            }

            try
            {
                scope.Connect();
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to Poll Service - " + e.Message);
            }

            ObjectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            try
            {
                // Win32_Service is filtered on Name, the short service name such as Browser, not
                // on the display name.
                query = new ObjectQuery("SELECT * FROM Win32_Service WHERE Name = '" + EscapeWqlString(serviceName) +
                                        "'");
                searcher = new ManagementObjectSearcher(scope, query);
                queryCollection = searcher.Get();
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to poll server - " + e.Message);
            }

            // The searcher and collection were declared outside the try block, and these using
            // statements dispose them on every exit path. A using statement on a null reference
            // simply skips disposal.
            using (searcher)
            using (queryCollection)
            {
                // No match throws ServiceNotFoundException and leaves serviceStatus at its
                // previous value.
                if (queryCollection != null && queryCollection.Count == 0)
                {
                    throw new ServiceNotFoundException("Service named " + serviceName + " was not found on server " +
                                                       server_name);
                }

                try
                {
                    // Only the first returned row is read, and the loop exits right after it.
                    foreach (ManagementObject service in queryCollection)
                    {
                        // The comparison is exact and case-sensitive against "Running". Every
                        // other state, such as Stopped, Paused or Start Pending, sets
                        // serviceStatus to false.
                        if ((service["State"]).ToString() == "Running")
                        {
                            serviceStatus = true;
                        }
                        else
                        {
                            serviceStatus = false;
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A missing State value makes ToString throw, which is reported here as
                    // UnableToPollException.
                    throw new UnableToPollException("Unable to Poll: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Retrieve a list of all services currently installed on the machine 
        /// </summary>
        /// <returns>A List<> of type ServiceDetails</returns>
        public List<ServiceDetails> GetListOfServices()
        {
            // One ServiceDetails entry is added per installed service, whatever state it is in.
            List<ServiceDetails> retval = new List<ServiceDetails>();

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");

            // Check username and passwd
            if (this.username != "")
                scope.Options.Username = this.username;
            if (this.password != "")
                scope.Options.Password = this.password;

            // check login first
            try
            {
                scope.Connect();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException(
                    "Error: Unable to Get List Of Services. Check your credentials, and that the server's RPC server is running.");
            }

            ObjectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            try
            {
                // Only the two columns that ServiceDetails stores are requested.
                query = new ObjectQuery("SELECT Name, DisplayName FROM Win32_Service");
                searcher = new ManagementObjectSearcher(scope, query);
                queryCollection = searcher.Get();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Error: Unable to get list of services. Check your credentials.");
            }

            // An empty result throws ServiceNotFoundException; a null collection is not checked
            // separately before the loop.
            if (queryCollection != null && queryCollection.Count == 0)
            {
                throw new ServiceNotFoundException("No services found on server " + server_name);
            }

            try
            {
                foreach (ManagementObject service in queryCollection)
                {
                    // Both public fields are assigned before the struct is used, which lets this
                    // local be added without calling new.
                    ServiceDetails details;
                    // A null DisplayName or Name makes ToString throw. The whole call then fails
                    // with UnableToPollException, and no partial list is returned.
                    details.DisplayName = (service["DisplayName"]).ToString();
                    details.Name = (service["Name"]).ToString();
                    retval.Add(details);
                }
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Unable to Poll: " + e.Message);
            }
            return retval;
        }
    }

    /// <summary>
    /// Reads the size and free space of one logical drive and derives the free and used percentages
    /// from them.
    /// </summary>
    public class DrivePoller : LoginPoller
    {
        /// <summary>
        /// Holds just the letter without a colon, because DoPoll appends the colon itself.
        /// </summary>
        protected string drive;
        protected bool disabled;
        /// <summary>
        /// Stored on a 0 to 100 scale by DoPoll, not as a fraction.
        /// </summary>
        protected double percentage;
        protected long total_space;
        protected long free_space;

        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        /// <summary>
        /// The drive we are polling
        /// </summary>
        public string DriveLetter
        {
            get { return drive; }
            set { drive = value; }
        }

        /// <summary>
        /// The percentage of drive space free
        /// </summary>
        public double PercentageFree
        {
            get { return percentage; }
            set { percentage = value; }
        }

        /// <summary>
        /// Computed on each read from the last stored percentage. Example: 25 percent free gives 75
        /// percent used.
        /// </summary>
        public double UsedPercentage
        {
            get { return 100.00 - PercentageFree; }
        }

        public long TotalSpace
        {
            get { return total_space; }
            set { total_space = value; }
        }

        public long FreeSpace
        {
            get { return free_space; }
            set { free_space = value; }
        }

        public override void DoPoll()
        {
            // As in the other pollers, a disabled poller throws before touching the network.
            if (disabled)
            {
                throw new PollerDisabledException("Poller Disabled");
            }

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");

            try
            {
                if (username != "")
                    scope.Options.Username = username;
                if (password != "")
                    scope.Options.Password = password;
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to Poll Drive " + e.Message);
            }

            try
            {
                scope.Connect();
            }
            catch (Exception e)
            {
                throw new UnableToPollException("Error: Unable to Poll Drive - " + e.Message);
            }

            ObjectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            try
            {
                // DeviceID in Win32_LogicalDisk has the form C:, so the colon is appended here. A
                // DriveLetter of "C" queries 'C:', while a DriveLetter of "C:" queries 'C::',
                // matches nothing, and throws DriveLetterNotFoundException.
                query = new ObjectQuery("SELECT * FROM Win32_LogicalDisk WHERE DeviceID = '" + EscapeWqlString(drive) +
                                        ":'");
                searcher = new ManagementObjectSearcher(scope, query);
                queryCollection = searcher.Get();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Error: Unable to Poll Drive - " + e.Message);
            }

            using (searcher)
            using (queryCollection)
            {
                // An empty result means the letter does not exist on that machine. A null
                // collection is reported separately as a generic poll failure.
                if ((queryCollection != null) && (queryCollection.Count == 0))
                {
                    throw new DriveLetterNotFoundException("Drive letter " + drive + " not found on server " +
                                                           server_name);
                }

                // A null collection is reported as a generic poll failure rather than as a missing
                // drive.
                if (queryCollection == null)
                {
                    throw new UnableToPollException("Error: Unable to Poll Drive");
                }

                try
                {
                    // Only the first row is used; the DeviceID filter is expected to match at most
                    // one disk.
                    foreach (ManagementObject drive_query in queryCollection)
                    {
                        // Size and FreeSpace are converted through their string form and parsed as
                        // long. If either value is null, the ToString call throws and the catch
                        // below reports it as UnableToPollException.
                        total_space = long.Parse((drive_query["Size"]).ToString());
                        free_space = long.Parse((drive_query["FreeSpace"]).ToString());
                        // Free space is cast to double before dividing, so the result is a fraction
                        // rather than a truncated long. Example: 25 GB free of 100 GB gives 0.25,
                        // stored as 25. A zero Size does not throw here; it yields NaN or infinity.
                        double percent = (double) free_space/total_space;
                        // Multiplying by 100 turns the fraction into a percentage, so 0.25 is
                        // stored as 25.
                        percentage = percent*100;
                        break;
                    }
                }
                catch (Exception e)
                {
                    // If parsing fails partway, total_space may already be updated while
                    // free_space and percentage still hold their previous values.
                    throw new UnableToPollException("Unable to Poll: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Retrieve a list of all logical drives currently attached to the computer
        /// </summary>
        /// <param name="include_network_drives">true if you want to include network drives</param>
        /// <returns>A List<> of type string</returns>
        public List<string> GetListOfDrives(bool include_network_drives)
        {
            // Returns DeviceID strings such as C: and D:, which include the colon.
            List<string> retval = new List<string>();

            ManagementScope scope = new ManagementScope(@"\\" + server_name +
                                                        @"\root\cimv2");

            // Check username and passwd
            try
            {
                if (this.username != "")
                    scope.Options.Username = this.username;
                if (this.password != "")
                    scope.Options.Password = this.password;
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException(
                    "Error: Unable to Get List Of Drives. Check your credentials, and that the server's RPC server is running.");
            }
            // check login first
            try
            {
                scope.Connect();
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException(
                    "Error: Unable to Get List Of Drives. Check your credentials, and that the server's RPC server is running.");
            }

            // Without a filter, every logical disk is listed, including removable, optical and
            // mapped network drives.
            String query_text = "SELECT DeviceID FROM Win32_LogicalDisk";
            // In Win32_LogicalDisk a DriveType of 4 marks a network drive, so false excludes
            // mapped network drives.
            if (include_network_drives == false) query_text += " where DriveType != 4";

            ObjectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            // Any error from building or running the query is swallowed here. The collection then
            // stays null, and the null check below turns that into UnableToPollException.
            try
            {
                query = new ObjectQuery(query_text);
                searcher = new ManagementObjectSearcher(scope, query);
                queryCollection = searcher.Get();
            }
            catch
            {
            }

            // An empty collection throws DriveLetterNotFoundException before the null check runs.
            if (queryCollection != null)
            {
                if (queryCollection.Count == 0)
                {
                    throw new DriveLetterNotFoundException("No drives found on server " + server_name);
                }
            }

            if (queryCollection == null)
            {
                Utilities.LogError("Query Collection empty", server_name);
                throw new UnableToPollException("Error: Unable to get list of drives. Check your credentials.");
            }

            try
            {
                foreach (ManagementObject drive_query in queryCollection)
                {
                    // Entries keep their colon, for example C:. Because DoPoll appends its own
                    // colon, the colon must be removed before an entry is used as DriveLetter.
                    retval.Add((drive_query["DeviceID"]).ToString());
                }
            }
            catch (Exception e)
            {
                Utilities.LogError(e.ToString(), server_name);
                throw new UnableToPollException("Unable to Poll: " + e.Message);
            }
            return retval;
        }
    }

    /// <summary>
    /// Element type returned by GetListOfServices. Name is the value ServicePoller.ServiceName
    /// expects, while DisplayName is the longer label shown for the same service.
    /// </summary>
    public struct ServiceDetails
    {
        public string DisplayName;
        public string Name;
    }
}
