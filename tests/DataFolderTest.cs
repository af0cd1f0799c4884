using System;
using System.Collections.Generic;
using System.IO;
using Poller;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test starts from an empty program data folder; a folder that was there before is put
    /// back afterwards.
    /// </summary>
    public abstract class DataFolderTest : IDisposable
    {
        protected static readonly string Folder = Utilities.GetProgramDataPath();
        static readonly string Saved = Folder + ".saved-by-tests";

        readonly List<string> hostFiles = new List<string>();

        /// <summary>
        /// Describes a Windows host to the System.Management stand-in; removed after the test.
        /// </summary>
        protected void WriteHost(string server, string xml)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("MANAGEMENT_HOSTS"), server + ".xml");
            File.WriteAllText(file, xml);
            hostFiles.Add(file);
        }

        /// <summary>
        /// The host "alpha", reached as CORP\admin with password "pw"
        /// </summary>
        protected void WriteAlphaHost()
        {
            WriteHost("alpha", @"<host username='CORP\admin' password='pw'>
  <Win32_LogicalDisk DeviceID='C:' Size='1000' FreeSpace='250' DriveType='3' />
  <Win32_LogicalDisk DeviceID='Z:' Size='500' FreeSpace='100' DriveType='4' />
  <Win32_Service Name='Browser' DisplayName='Computer Browser' State='Running' />
  <Win32_Service Name='Spooler' DisplayName='Print Spooler' State='Stopped' />
  <Win32_Process Name='explorer.exe' />
  <Win32_Process Name=""O'Brien\x.exe"" />
</host>");
        }

        protected DataFolderTest()
        {
            if (Directory.Exists(Saved))
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
            }
            else if (Directory.Exists(Folder))
            {
                Directory.Move(Folder, Saved);
            }
            Utilities.CreateProgramDataFolder();
        }

        public virtual void Dispose()
        {
            hostFiles.ForEach(File.Delete);
            Directory.Delete(Folder, true);
            if (Directory.Exists(Saved))
                Directory.Move(Saved, Folder);
        }
    }
}
