using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Permissions;

namespace Dolinay
{
    /// <summary>
    /// EventHandler used by DriveDetector.
    /// </summary>
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

}
