using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Dolinay
{
    /// <summary>
    /// EventHandler used by DriveDetector.
    /// </summary>
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    /// <summary>
    /// Our class for passing in custom arguments to our event handlers.
    /// </summary>
    public class DriveDetectorEventArgs : EventArgs
    {
        /// <summary>
        /// The drive that arrived or was removed, e.g. "E:\".
        /// </summary>
        public string Drive;
    }

    /// <summary>
    /// Detects removable drives being attached or removed. It watches the removable disks
    /// (Win32_LogicalDisk, DriveType=2) on a timer of the given control's thread; the drives
    /// present when it starts raise no event.
    /// </summary>
    public class DriveDetector
    {
        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        private Timer mTimer = new Timer();
        private List<string> mDrives;

        public DriveDetector(Control control)
        {
            mDrives = GetDrives();
            mTimer.Interval = 1000;
            mTimer.Tick += new EventHandler(OnTick);
            mTimer.Start();
            control.Disposed += delegate { mTimer.Dispose(); };
        }

        private static List<string> GetDrives()
        {
            List<string> drives = new List<string>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("select * from Win32_LogicalDisk where DriveType=2"));
            foreach (ManagementObject drive in searcher.Get())
            {
                drives.Add(drive["DeviceID"].ToString() + "\\");
            }
            return drives;
        }

        private void OnTick(object sender, EventArgs e)
        {
            List<string> drives = GetDrives();
            List<string> old = mDrives;
            mDrives = drives;
            foreach (string drive in old)
            {
                if (!drives.Contains(drive) && DeviceRemoved != null)
                {
                    DeviceRemoved(this, new DriveDetectorEventArgs { Drive = drive });
                }
            }
            foreach (string drive in drives)
            {
                if (!old.Contains(drive) && DeviceArrived != null)
                {
                    DeviceArrived(this, new DriveDetectorEventArgs { Drive = drive });
                }
            }
        }
    }

}
