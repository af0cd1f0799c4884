/*
 * Polls one server's drives, services and processes, each on its own thread, and records the
 * results through the shared Utilities helpers. DoPoll starts three threads that all read the same
 * Server field, so Server must be set before DoPoll is called and left unchanged while those
 * threads run. Each poll method builds the login from the server's access settings and calls the
 * matching poller's DoPoll. On success it writes a log entry, and it sends an e-mail alert when an
 * item is stopped or a drive is more than 85% used. Failures are logged and usually alerted, and
 * some of them end the rest of that server's pass for that kind of item.
 */
using System;
using System.Threading;
using Poller;

namespace PollerService
{
  public class PollerClass
  {
    /// <summary>
    /// Server whose drives, services and processes are polled; when it is null, every poll method
    /// returns without doing anything.
    /// </summary>
    public Poller.ServerInfo Server;

    /// <summary>
    /// Returns as soon as the three threads are started, without waiting for them, so the drive,
    /// service and process polls of this server run at the same time and may finish in any order.
    /// </summary>
    public void DoPoll()
    {
        ThreadStart ts = new ThreadStart(ExecuteDriveThreadedPoll);
        Thread thread = new Thread(ts);
        thread.Start();

        ThreadStart tsService = new ThreadStart(ExecuteServiceThreadedPoll);
        Thread threadService = new Thread(tsService);
        threadService.Start();

        ThreadStart tsProcess = new ThreadStart(ExecuteProcessThreadedPoll);
        Thread threadProcess = new Thread(tsProcess);
        threadProcess.Start();
    }

    /// <summary>
    /// Polls each process named in Server.PolledProcesses with a new ProcessPoller, then records a
    /// Running or Stopped entry against the process and server IDs in the log.
    /// </summary>
    public void ExecuteProcessThreadedPoll()
    {
        if (Server != null)
        {
            foreach (string process in Server.PolledProcesses)
            {
                ProcessPoller pp = new ProcessPoller();
                pp.Server = Server.ServerName;
                pp.ProcessName = process;

                if (Server.AccessDomain != "")
                {
                    pp.Username = Server.AccessDomain.Trim() + "\\" + Server.AccessUsername.Trim();
                }
                else
                {
                    pp.Username = Server.AccessUsername.Trim();
                }

                pp.Password = Server.AccessPassword;

                try
                {
                    pp.DoPoll();
                }
                catch (UnableToPollException utp)
                {
                    Utilities.LogError("Unable to poll process '" + pp.ProcessName + "' on server " + pp.Server + ".  " + utp.Message, Server.ServerName);
                    Utilities.SendEmailAlert(pp.Server, "Cannot connect to server to poll.");
                    // A connection failure ends the process loop, so the processes after the
                    // failing one are not polled until the next pass.
                    return;
                }
                catch (ServiceNotFoundException snf)
                {
                    Utilities.LogError("Unable to poll process '" + pp.ProcessName + "' on server " + pp.Server + ": Service not found!  " + snf.Message, Server.ServerName);
                    Utilities.SendEmailAlert(pp.Server, "Process " + pp.ProcessName + " not found on the server.");
                    // Unlike the service and drive polls, a missing process also returns here, so
                    // every later process in the list is skipped on this pass.
                    return;
                }
                catch (PollerDisabledException pdise)
                {
                    Utilities.LogError("Unable to poll process '" + pp.ProcessName + "' on server " + pp.Server + ": Registration required! " + pdise.Message, Server.ServerName);
                    // A disabled poller is only logged, with no e-mail alert, and ends this
                    // server's process polling.
                    return;
                }

                // Looks up or creates the IDs the log entry needs; a server ID of -1 means the
                // server is not in the log yet, so it is added and its new ID is used.
                int processIDInLog = Utilities.AddProcessToLogIfNotExists(pp.ProcessName);
                int serverIDInLog = Utilities.GetServerDatabaseID(pp.Server);

                if (serverIDInLog == -1)
                {
                    serverIDInLog = Utilities.AddServerDatabaseID(pp.Server);
                }

                // A stopped process sends an alert on every pass in which it is found stopped, in
                // addition to being logged.
                if (pp.ProcessStatus == false)
                {
                    Utilities.SendEmailAlert(pp.Server, "Process '" + pp.ProcessName + "' was not running on the server.");
                }

                string processStatus = "Running";

                if (pp.ProcessStatus == false)
                {
                    processStatus = "Stopped";
                }

                Utilities.AddProcessLogEntry(processIDInLog, serverIDInLog, processStatus);
            }
        }
    }

    /// <summary>
    /// Polls each entry of Server.PolledServices with one shared ServicePoller whose name, display
    /// name and credentials are overwritten for each service, then logs that service as Running or
    /// Stopped.
    /// </summary>
    public void ExecuteServiceThreadedPoll()
    {
        if (Server != null)
        {
            ServicePoller sp = new ServicePoller();

            foreach (Poller.ServiceDetails service in Server.PolledServices)
            {
                sp.Server = Server.ServerName;
                sp.ServiceName = service.Name;
                sp.ServiceDisplayName = service.DisplayName;

                if (Server.AccessDomain != "")
                {
                    sp.Username = Server.AccessDomain.Trim() + "\\" + Server.AccessUsername.Trim();
                }
                else
                {
                    sp.Username = Server.AccessUsername.Trim();
                }

                sp.Password = Server.AccessPassword;

                try
                {
                    sp.DoPoll();
                }
                catch (UnableToPollException utp)
                {
                    Utilities.LogError("Unable to poll service '" + sp.ServiceName + "' on server " + sp.Server + ".  " + utp.Message, Server.ServerName);
                    Utilities.SendEmailAlert(sp.Server, "Cannot connect to server to poll.");
                    // As with processes, a connection failure stops the rest of this server's
                    // services for this pass.
                    return;
                }
                catch (ServiceNotFoundException snf)
                {
                    Utilities.LogError("Unable to poll service '" + sp.ServiceName + "' on server " + sp.Server + ": Service not found!  " + snf.Message, Server.ServerName);
                    Utilities.SendEmailAlert(sp.Server, "Service " + sp.ServiceName + " not found on the server.");
                    // A missing service is logged and alerted, then skipped, so the remaining
                    // services are still polled.
                    continue;
                }
                catch (PollerDisabledException pdise)
                {
                    Utilities.LogError("Unable to poll service '" + sp.ServiceName + "' on server " + sp.Server + ": Registration required! " + pdise.Message, Server.ServerName);
                    return;
                }                

                // The service is keyed in the log by both its name and display name.
                int serviceIDInLog = Utilities.AddServiceToLogIfNotExists(sp.ServiceName, sp.ServiceDisplayName);
                int serverIDInLog = Utilities.GetServerDatabaseID(sp.Server);

                if (serverIDInLog == -1)
                {
                    serverIDInLog = Utilities.AddServerDatabaseID(sp.Server);
                }

                string serviceStatusString = "Running";

                if (sp.ServiceStatus == false)
                {
                    Utilities.SendEmailAlert(sp.Server, "Service '" + sp.ServiceDisplayName + "' is not running on the server. (Service is stopped)");
                    serviceStatusString = "Stopped";
                }
                Utilities.AddServiceLogEntry(serviceIDInLog, serverIDInLog, serviceStatusString);
            }
        }
    }

    /// <summary>
    /// Polls each drive letter in Server.PolledDrives with a new DrivePoller and logs its total,
    /// free and used space together with the used percentage.
    /// </summary>
    public void ExecuteDriveThreadedPoll()
    {
        if (Server != null)
        {
            DrivePoller poller;

            foreach (string drive in Server.PolledDrives)
            {
                poller = new DrivePoller();
                poller.Server = Server.ServerName;
                poller.DriveLetter = drive;

                if (Server.AccessDomain != "")
                {
                    poller.Username = Server.AccessDomain.Trim() + "\\" + Server.AccessUsername.Trim();
                }
                else
                {
                    poller.Username = Server.AccessUsername.Trim();
                }

                poller.Password = Server.AccessPassword;

                try
                {
                    poller.DoPoll();
                }
                catch (UnableToPollException utp)
                {
                    Utilities.LogError("Unable to poll drive " + poller.DriveLetter + " on server " + poller.Server + ".  " + utp.Message, Server.ServerName);
                    Utilities.SendEmailAlert(poller.Server, "Could not connect to drive '" + poller.DriveLetter + "' on the server.");
                    // A connection failure on one drive skips the remaining drives of this server
                    // until the next pass; a missing drive skips only itself.
                    return;
                }
                catch (DriveLetterNotFoundException dnf)
                {
                    Utilities.LogError("Unable to poll drive " + poller.DriveLetter + " on server " + poller.Server + ": Drive not found!  " + dnf.Message, Server.ServerName);
                    Utilities.SendEmailAlert(poller.Server, "Drive '" + poller.DriveLetter + "' was not found on the server.");
                    continue;
                }
                catch (PollerDisabledException pdise)
                {
                    Utilities.LogError("Unable to poll drive " + poller.DriveLetter + " on server " + poller.Server + ": Registration required! " + pdise.Message, Server.ServerName);
                    // Registration-required failures end the drive pass without an e-mail alert.
                    return;
                }

                // Used space is derived as total minus free, and the percentage is cut to an int,
                // e.g. 79.9 is logged as 79.
                Utilities.AddLogEntry(poller.Server, poller.DriveLetter, poller.TotalSpace, poller.FreeSpace, (poller.TotalSpace - poller.FreeSpace), (int)poller.UsedPercentage);

                // The test uses the unrounded percentage, so 85.4 triggers an alert that reads 85%
                // full, while exactly 85 does not.
                if (poller.UsedPercentage > 85)
                {
                    Utilities.SendEmailAlert(poller.Server, "Drive '" + poller.DriveLetter + "' is " + ((int)poller.UsedPercentage).ToString() + "% full.");
                }
            }
        }
    }
  }
}
