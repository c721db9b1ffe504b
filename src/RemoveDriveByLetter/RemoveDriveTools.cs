/*
 * Ejects a drive given as a letter with colon, such as "H:", by linking the volume to its disk,
 * floppy or CD-ROM device node and asking Plug and Play to eject that node's parent. RemoveDrive
 * opens the volume and reads its storage device number through GetDeviceNumber, then gets the
 * drive type and DOS device name. GetDrivesDevInstByDeviceNumber uses these to choose a device
 * interface class, opens each present interface of that class and returns the device instance
 * whose storage device number matches. RemoveDrive then requests the eject, retrying a few times.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;

namespace RemoveDriveByLetter
{
    /// <summary>
    /// Provides static functions to safely remove generic drives
    /// based on the drive letter.
    /// </summary>
    public class RemoveDriveTools
    {
        /// <summary>
        /// Device interface class GUIDs; GetDrivesDevInstByDeviceNumber selects one by drive type
        /// and DOS device name, and SetupDiGetClassDevs enumerates only the interfaces of that
        /// class.
        /// </summary>
        private const string GUID_DEVINTERFACE_VOLUME = "53f5630d-b6bf-11d0-94f2-00a0c91efb8b";
        private const string GUID_DEVINTERFACE_DISK = "53f56307-b6bf-11d0-94f2-00a0c91efb8b";
        private const string GUID_DEVINTERFACE_FLOPPY = "53f56311-b6bf-11d0-94f2-00a0c91efb8b";
        private const string GUID_DEVINTERFACE_CDROM = "53f56308-b6bf-11d0-94f2-00a0c91efb8b";

        /// <summary>
        /// ~0 is -1, the value handles are compared against after ToInt64 (pointer-sized on 64-bit).
        /// </summary>
        private const int INVALID_HANDLE_VALUE = ~0;
        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int GENERIC_WRITE = 0x40000000;
        private const int FILE_SHARE_READ = 0x00000001;
        private const int FILE_SHARE_WRITE = 0x00000002;
        private const int OPEN_EXISTING = 3;
        private const int FSCTL_LOCK_VOLUME = 0x00090018;
        private const int FSCTL_DISMOUNT_VOLUME = 0x00090020;
        private const int IOCTL_STORAGE_EJECT_MEDIA = 0x2D4808;
        private const int IOCTL_STORAGE_MEDIA_REMOVAL = 0x002D4804;
        private const int IOCTL_STORAGE_GET_DEVICE_NUMBER = 0x002D1080;

        /// <summary>
        /// ERROR_NO_MORE_ITEMS ends interface enumeration normally; ERROR_INSUFFICIENT_BUFFER is
        /// the expected failure of the size-probing detail call. Any other error is thrown as a
        /// Win32Exception.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_INVALID_DATA = 13;
        /// <summary>
        /// Combined as flags so the device list holds only devices that are present, and so the
        /// GUID is read as a device interface class.
        /// </summary>
        private const int DIGCF_PRESENT = 0x00000002;
        private const int DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// The implicit numbering (UNKNOWN 0, NO_ROOT_DIR 1, REMOVABLE 2, FIXED 3, REMOTE 4, CDROM
        /// 5, RAMDISK 6) must match GetDriveType's return codes, so members must not be reordered.
        /// </summary>
        enum DriveType : uint
        {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR,
            DRIVE_REMOVABLE,
            DRIVE_FIXED,
            DRIVE_REMOTE,
            DRIVE_CDROM,
            DRIVE_RAMDISK
        }

        /// <summary>
        /// Used by the SetupDiGetDeviceInterfaceDetail function [Vista and later] to store data 
        /// about a specified device interface. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            /// <summary>
            /// Only this header is written before the detail call. The variable-length device path
            /// starts at devicePath and is read back from offset 4, right after this int.
            /// </summary>
            public int cbSize;
            public short devicePath;
        }

        /// <summary>
        /// Used by the SetupDiEnumDeviceInterfaces function to store information about a device interface. 
        /// It uniquely identifies an instance of a device interface belonging to a device information set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// The API checks cbSize, so it is set to the marshaled size when each instance is
            /// constructed; a new instance is created for every enumeration step.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));
            public Guid interfaceClassGuid = Guid.Empty;
            public int flags = 0;
            public IntPtr reserved = IntPtr.Zero;
        }

        /// <summary>
        /// Used by the SetupDiEnumDeviceInfo function to return information about a device information element 
        /// in the device information set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SP_DEVINFO_DATA
        {
            public int cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA));
            public Guid classGuid = Guid.Empty;
            /// <summary>
            /// Receives the device instance handle; GetDrivesDevInstByDeviceNumber returns it for
            /// the matching interface.
            /// </summary>
            public int devInst = 0;
            public IntPtr reserved = IntPtr.Zero;
        }

        /// <summary>
        /// Sequential ints laid out to match the output of IOCTL_STORAGE_GET_DEVICE_NUMBER; only
        /// DeviceNumber is read.
        /// </summary>
        private struct STORAGE_DEVICE_NUMBER
        {
            public int DeviceType;
            public int DeviceNumber;
            public int PartitionNumber;
        }

        /// <summary>
        /// Veto reasons reported by the CM_Request_Device_Eject overload that has an out parameter.
        /// </summary>
        private enum PNP_VETO_TYPE : int
        {
            Ok = 0,
            TypeUnknown,
            LegacyDevice,
            PendingClose,
            WindowsApp,
            WindowsService,
            OutstandingOpen,
            Device,
            Driver,
            IllegalDeviceRequest,
            InsufficientPower,
            NonDisableable,
            LegacyDriver,
            InsufficientRights
        }


            /// <summary>
            /// Expects a root path with a trailing backslash, such as "H:\", which is how
            /// RemoveDrive calls it.
            /// </summary>
            [DllImport("kernel32.dll")]
            static extern DriveType GetDriveType([MarshalAs(UnmanagedType.LPStr)] string lpRootPathName); 
        /// <summary>
        /// Returns the number of characters stored in lpTargetPath, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("setupapi.dll")]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, int flags);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, SP_DEVICE_INTERFACE_DATA deviceInterfaceData);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, SP_DEVICE_INTERFACE_DATA deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, SP_DEVINFO_DATA deviceInfoData);
        [DllImport("setupapi.dll")]
        private static extern uint SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
        [DllImport("setupapi.dll")]
        private static extern int CM_Get_Parent(ref int pdnDevInst, int dnDevInst, int ulFlags);
        [DllImport("setupapi.dll")]
        private static extern int CM_Request_Device_Eject(int dnDevInst, out PNP_VETO_TYPE pVetoType, StringBuilder pszVetoName, int ulNameLength, int ulFlags);
        /// <summary>
        /// The same entry point declared with an IntPtr veto argument, so that a zero pointer and a
        /// null name buffer can be passed and no veto details are requested.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "CM_Request_Device_Eject")]
        private static extern int CM_Request_Device_Eject_NoUi(int dnDevInst, IntPtr pVetoType, StringBuilder pszVetoName, int ulNameLength, int ulFlags);



        /// <summary>
        /// Returns true only once an eject request succeeds. It returns false when the volume
        /// cannot be opened, the device number or DOS name cannot be read, no matching device is
        /// found, or all eject attempts fail.
        /// </summary>
        public static bool RemoveDrive(string driveCharWithColon)
        {
            // Verilen sürücü harfiyle bir dosya tanımlayıcısı (handle) elde edelim.

            IntPtr hVolume = CreateFile(@"\\.\" + driveCharWithColon, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // The volume is opened with no read or write access, and with read and write sharing,
            // only to query its device number.
            if (hVolume.ToInt64() == INVALID_HANDLE_VALUE)
                return false;

            // Handle ile birlikte fiziksel aygıt numarasını da elde edelim.

            long lDeviceNumber = GetDeviceNumber(hVolume);
            // GetDeviceNumber has already closed hVolume on every path, so nothing is left to
            // release here.
            if (lDeviceNumber == -1)
                return false;

            // Aygıttan gerekli bilgileri de toplayıp aygıtı çıkarttıralım.

            string sDriveLetterWithBackSlash = driveCharWithColon + @"\";
            DriveType driveType = GetDriveType(sDriveLetterWithBackSlash);

            // The DOS device name is needed only to tell floppy drives from other removable
            // drives.
            StringBuilder sDosDeviceName = new StringBuilder(250);
            uint ucchMax = 250;
            uint iReturnLength = QueryDosDevice(driveCharWithColon, sDosDeviceName, (int)ucchMax);

            if (iReturnLength == 0)
                return false;

            // 0 stands for an unsupported drive type or for no interface of the chosen class with
            // the same device number.
            long hDrivesDevInst = GetDrivesDevInstByDeviceNumber(lDeviceNumber, driveType, sDosDeviceName.ToString());
            if (hDrivesDevInst == 0)
                return false;

            int pSUN_DevInst = 0;
            // The eject is requested for the parent of the disk's device node, not for the disk
            // node itself.
            CM_Get_Parent(ref pSUN_DevInst, (int)hDrivesDevInst, 0);

            // Up to three attempts, each followed by a 500 ms sleep if it fails, so total failure
            // takes about 1.5 s. A result of 0 is success; any nonzero value counts as a failed
            // attempt.
            for (int i = 1; i <= 3; i++)
            {
                int result = CM_Request_Device_Eject_NoUi(pSUN_DevInst, IntPtr.Zero, null, 0, 0);

                if (result == 0)
                    return true;

                System.Threading.Thread.Sleep(500);
            }

            return false;
        }


        /// <summary>
        /// Takes ownership of handle and always closes it, even if DeviceIoControl throws, so
        /// callers must not use it again. It returns -1 when the IOCTL wrote no bytes. Success is
        /// judged by cbBytesReturned rather than by the call's return value.
        /// </summary>
        private static long GetDeviceNumber(IntPtr handle)
        {
            long DeviceNumber = -1;

            int cbBytesReturned;
            int nOutSize = 1024;
            IntPtr lpOutBuffer = Marshal.AllocHGlobal(nOutSize);

            try
            {
                DeviceIoControl(handle, IOCTL_STORAGE_GET_DEVICE_NUMBER, IntPtr.Zero, 0, lpOutBuffer, nOutSize, out cbBytesReturned, IntPtr.Zero);
            }
            finally
            {
                CloseHandle(handle);
            }

            if (cbBytesReturned > 0)
            {
                // Only DeviceNumber is kept, so two partitions on the same disk, for example E:
                // and F: both on disk 1, both yield 1 and match the same disk device.
                STORAGE_DEVICE_NUMBER sdn = (STORAGE_DEVICE_NUMBER)Marshal.PtrToStructure(lpOutBuffer, typeof(STORAGE_DEVICE_NUMBER));
                DeviceNumber = sdn.DeviceNumber;
            }

            Marshal.FreeHGlobal(lpOutBuffer);

            return DeviceNumber;
        }

        /// <summary>
        /// Returns the devInst of the present interface whose storage device number equals
        /// DeviceNumber, or 0. It throws Win32Exception on unexpected SetupAPI errors and releases
        /// the device info list before returning or throwing.
        /// </summary>
        private static long GetDrivesDevInstByDeviceNumber(long DeviceNumber, DriveType DriveType, string dosDeviceName)
        {
            // Floppy targets look like "\Device\Floppy0", while other removable volumes map to
            // names such as "\Device\HarddiskVolume3".
            bool notFloppyDrive = !dosDeviceName.Contains(@"\Floppy");

            Guid guid;
            // Removable drives use the disk or floppy class, fixed drives the disk class, and
            // CD-ROMs the CD-ROM class. Any other type returns 0 before a device list is created.
            switch (DriveType)
            {
                case DriveType.DRIVE_REMOVABLE:
                    if (notFloppyDrive)
                    {
                        guid = new Guid(GUID_DEVINTERFACE_DISK);
                    }
                    else
                    {
                        guid = new Guid(GUID_DEVINTERFACE_FLOPPY);
                    }
                    break;
                case DriveType.DRIVE_FIXED:
                    guid = new Guid(GUID_DEVINTERFACE_DISK);
                    break;
                case DriveType.DRIVE_CDROM:
                    guid = new Guid(GUID_DEVINTERFACE_CDROM);
                    break;
                default:
                    return 0;
            }

            IntPtr hDevInfo = SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            if (hDevInfo.ToInt64() == INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // iFunction is the member index passed to SetupDiEnumDeviceInterfaces. It goes up by
            // one for each interface, whether or not that interface matches.
            int iFunction = 0;
            while (true)
            {
                bool bResult;
                SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
                bResult = SetupDiEnumDeviceInterfaces(hDevInfo, null, ref guid, iFunction, interfaceData);
                if (!bResult)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (err != ERROR_NO_MORE_ITEMS)
                    {
                        SetupDiDestroyDeviceInfoList(hDevInfo);
                        throw new Win32Exception(err);
                    }

                    break;
                }

                SP_DEVINFO_DATA devInfoData = new SP_DEVINFO_DATA();
                int pSize = 0;

                // First call with no buffer and size 0 only to learn pSize, the full detail size
                // including the path.
                bResult = SetupDiGetDeviceInterfaceDetail(hDevInfo, interfaceData, IntPtr.Zero, 0, ref pSize, devInfoData);

                if (!bResult)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (err != ERROR_INSUFFICIENT_BUFFER)
                    {
                        SetupDiDestroyDeviceInfoList(hDevInfo);
                        throw new Win32Exception(err);
                    }
                }

                // allocate buffer
                IntPtr interfaceDetailStructPtr = Marshal.AllocHGlobal(pSize);

                SP_DEVICE_INTERFACE_DETAIL_DATA structObj = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                // The header size, not the buffer size, goes in cbSize. With Pack = 2 this is the
                // int plus one short, 4 + 2 = 6 bytes; a 64-bit process pads it to 8. The API
                // checks this value against the fixed part of the structure.
                structObj.cbSize = IntPtr.Size == 8 ? 8 : Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA));

                // Copies just the cbSize header into the start of the pSize-byte buffer; the API
                // fills the path after it.
                Marshal.StructureToPtr(structObj, interfaceDetailStructPtr, false);

                // get structure
                if (!SetupDiGetDeviceInterfaceDetail(hDevInfo, interfaceData, interfaceDetailStructPtr, pSize, ref pSize, devInfoData))
                {
                    Marshal.FreeHGlobal(interfaceDetailStructPtr);
                    SetupDiDestroyDeviceInfoList(hDevInfo);
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // The path starts right after the 4-byte cbSize field, matching the offset of
                // devicePath.
                IntPtr pDevicePathName = (IntPtr)((long)interfaceDetailStructPtr + Marshal.SizeOf(typeof(int)));

                // Reads as Auto to match the CharSet.Auto declaration of the detail call, so the
                // path is decoded in the same width it was written.
                string devicePathName = Marshal.PtrToStringAuto(pDevicePathName);

                // The buffer is freed once the string is copied out; devicePathName does not
                // depend on it.
                Marshal.FreeHGlobal(interfaceDetailStructPtr);

                // An interface that cannot be opened is skipped, and enumeration moves on to the
                // next index.
                IntPtr hDrive = CreateFile(devicePathName, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

                if (hDrive.ToInt64() != INVALID_HANDLE_VALUE)
                {
                    // GetDeviceNumber closes hDrive, so no handle from this loop stays open.
                    long driveDeviceNumber = GetDeviceNumber(hDrive);
                    // Compares the volume's device number with this interface's device number; for
                    // example, volume H: on disk 2 matches the disk interface that also reports 2.
                    if (DeviceNumber == driveDeviceNumber)
                    {
                        // The info list is released on every exit: here on a match, after the
                        // loop when nothing matches, and before each error is thrown.
                        SetupDiDestroyDeviceInfoList(hDevInfo);
                        return devInfoData.devInst;
                    }
                }

                iFunction++;
            }

            SetupDiDestroyDeviceInfoList(hDevInfo);

            return 0;
        }


        static void Test()
        {
            bool ok = RemoveDrive("H:");
        }
        

    }
}
