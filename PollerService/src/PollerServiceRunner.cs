/*
 * Windows service host that starts a background thread which, every configured number of minutes,
 * polls every server in the stored server list. OnStart first checks the registration key. When
 * the key is invalid, it stores the current time as the first run if none is recorded. Once 30
 * days from that time have passed, it mails a notice and returns without starting the thread;
 * before then it mails the number of days remaining. RunConsole starts the same loop without this
 * check.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Net.NetworkInformation;

namespace PollerService
{
 public class PollerServiceRunner : ServiceBase
 {
   private Thread mainThread;
   private bool shouldStop; 

   public PollerServiceRunner()
    {
    }
    
    public static void Main(string[] args) {
	    ServiceBase[] ServicesToRun = new ServiceBase[] { new PollerServiceRunner() };
	    Run(ServicesToRun);
    }

    protected override void OnStop()
    {
        base.OnStop();

        if (mainThread != null)
        {
            // Aborting stops only the loop thread; the per-server poll threads it already started
            // are separate threads and keep running.
            mainThread.Abort();
        }
    }

    protected override void OnStart(string[] args)
    {
        base.OnStart(args);

        string registrationCode = Poller.Utilities.GetRegistrationKey();

        if (Poller.Utilities.CheckRegistrationCode(registrationCode) == false)
        {
            string firstrun = Poller.Utilities.GetFirstRunDate();

            // An empty stored value means there has been no first run yet, so the current time
            // becomes the start of the 30 days.
            if (firstrun == "")
            {
                string runDate = DateTime.Now.ToString();
                firstrun = runDate;
                Poller.Utilities.SaveFirstRunDate(DateTime.Now.ToString());
            }

            DateTime firstRunDate = DateTime.Parse(firstrun);
            DateTime expireDate = firstRunDate.AddDays(30);
            TimeSpan difference = expireDate.Subtract(DateTime.Now);
            // Days counts only whole days, e.g. a first run 28 days and 5 hours ago leaves 1 day
            // 19 hours, so Days is 1; a remainder under one day gives 0, so the last partial day
            // already stops the service.
            int days = difference.Days;

            if (days <= 0)
            {
                Poller.Utilities.SendEmail("Easy Server Monitor Complete - NOT REGISTERED", "This program has exceeded its free trial limit of 30 days. It will no longer function until registered.");
                return;
            }
            else
            {
                Poller.Utilities.SendEmail("Easy Server Monitor Complete - NOT REGISTERED", "You have not registered your copy of Easy Server Monitor Complete. You have " + days.ToString() + " days remaining in your 30 day trial.  You can register any time at http://www.vendor.example/products ");
            }
        }

        ThreadStart ts = new ThreadStart(RunThread);
        mainThread = new Thread(ts);
        mainThread.Start();
    }

    public void RunConsole()
    {
        System.Console.WriteLine("Running!");
        
        ThreadStart ts = new ThreadStart(RunThread);
        mainThread = new Thread(ts);
        mainThread.Start();
    }

    public void RunThread()
    {
        Poller.Utilities.CreateLogFile();

        Poller.Settings serverSettings = Poller.Utilities.LoadSettings();
        // Minutes are converted to milliseconds for Thread.Sleep, e.g. 5 minutes gives 300000; the
        // settings are read only once, so a change takes effect only after the loop restarts.
        int pollerSleepTime = serverSettings.MinutesBetweenPolls * 60 * 1000;

        while (!shouldStop)
        {
            // DoPoll returns as soon as the per-server threads are started, so the sleep is timed
            // from that point and not from when the polls finish.
            DoPoll();

            Thread.Sleep(pollerSleepTime);
        }
    }

    public void DoPoll()
    {
        // The server list is reloaded on every pass, so edits apply from the next poll; each
        // server gets its own PollerClass, so their threads never share a Server field.
        List<Poller.ServerInfo> serverList = Poller.Utilities.LoadServerList();

        foreach (Poller.ServerInfo server in serverList)
        {
            PollerClass poller = new PollerClass();
            poller.Server = server;
            poller.DoPoll();
        }
    }
 }
}
