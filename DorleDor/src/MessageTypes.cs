/*
 * Finds cameras of two kinds behind IDeviceFinder and returns their details as plain data objects.
 * The GIGE finder asks a native library for the camera count and copies each fixed-size native
 * record into DeviceInfoGIGE. The CL finder reads the count, model and board number from WPF
 * application properties. Each finder returns null from the getter meant for the other kind, so
 * callers pick the getter by getSearchType.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PluginInterface;



/// <summary>
/// Result record for one GIGE camera; every field starts as an empty string, so a field the finder
/// does not fill is never null.
/// </summary>
public class DeviceInfoGIGE
{
    public string macNIC = "";
    public string ipNIC = "";
    public string macCAM = "";
    public string ipCAM = "";
    public string manufacturerCAM = "";
    public string modelCAM = "";
    public string userDefName = "";
    public string serNumber = "";
    public string Version = "";
}

/// <summary>
/// Result record for one CL camera; CL_Finder sets cardID to either the device index or the fixed
/// board number, and portID to 0 on both paths.
/// </summary>
public class DeviceInfoCL
{
    public string manufacturerCAM = "";
    public string modelCAM = "";
    public string userDefName = "";
    public string serNumber = "";
    public string Version = "";

    public int cardID = 0;
    public int portID = 0;
}

internal class GIGE_Finder : IDeviceFinder
{
    /// <summary>
    /// Mirrors the native record: sequential layout, ANSI strings, each inlined as a fixed
    /// 50-character buffer, so field order and sizes must match the native declaration or later
    /// fields read shifted data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Ansi)]
    public struct DeviceInfoInterop
    {
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string macAddressNIC;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string ipAddressNIC;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string macAddressCAM;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string ipAddressCAM;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string manufacturerCAM;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string modelCAM;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string userDefName;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string serialNumber;
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 50)]
        public string version;
    };

    /// <summary>
    /// Returns 0 on success and writes the number of cameras found into cameras; timeout is passed
    /// through unchanged.
    /// </summary>
    [DllImport("DeviceFinderDll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "expFindAvailableCamera")]
    public static extern int expFindAvailableCamera(ref int cameras,int timeout);

    [DllImport("DeviceFinderDll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "expGetDeviceInfo")]
    public static extern int expGetDeviceInfo(int device,ref DeviceInfoInterop devInfo);

    public DEVICE_TYPE getSearchType()
    {
        return DEVICE_TYPE.GIGE;
    }

    public int getAvailableDevices()
    {
        int availableDevices = 0;
        // Any nonzero status is reported as zero cameras, so callers cannot tell a failed search
        // from an empty one.
        if (expFindAvailableCamera(ref availableDevices, 2000) == 0)
        {
            return availableDevices;
        }
        return 0;
    }

    public DeviceInfoGIGE getDeviceInformationGIGE(int device)
    {
        DeviceInfoInterop di = new DeviceInfoInterop();
        // A nonzero status returns null, so callers must null-check before reading fields.
        if (expGetDeviceInfo(device, ref di) == 0)
        {
            DeviceInfoGIGE temp = new DeviceInfoGIGE();
            temp.macNIC = di.macAddressNIC;
            temp.ipNIC = di.ipAddressNIC;
            temp.macCAM = di.macAddressCAM;
            temp.ipCAM = di.ipAddressCAM;
            temp.manufacturerCAM = di.manufacturerCAM;
            temp.modelCAM = di.modelCAM;
            temp.userDefName = di.userDefName;
            temp.Version = di.version;
            temp.serNumber = di.serialNumber;
            return temp;
        }
        return null;
    }

    public DeviceInfoCL getDeviceInformationCL(int device)
    {
        return null;
    }
}


internal class CL_Finder : IDeviceFinder
{
    private List<DeviceInfoCL> infoList = null;
    /// <summary>
    /// -1 means no fixed board: devices are then counted from the "CLNumberOfDevices" property and
    /// numbered by index.
    /// </summary>
    private int boardID = -1;

    public CL_Finder()
    {
        infoList = new List<DeviceInfoCL>();
        try{
            // A missing "Grabber" property (int.Parse throws on null), a non-string value or
            // non-numeric text all leave boardID at -1.
            boardID = int.Parse((string)System.Windows.Application.Current.Properties["Grabber"]);
        }catch(Exception){
            boardID = -1;
        }

    }
        
    public DEVICE_TYPE getSearchType()
    {
        return DEVICE_TYPE.CL;
    }
    public int getAvailableDevices()
    {
        if (boardID == -1)
        {
            // Convert.ToInt32 turns a missing property (null) into 0; a fixed board reports
            // exactly one device.
            return Convert.ToInt32(System.Windows.Application.Current.Properties["CLNumberOfDevices"]);
        }
        else
        {
            return 1;
        }
    }

    public DeviceInfoCL getDeviceInformationCL(int device)
    {
        try
        {
            DeviceInfoCL deviceInfo = new DeviceInfoCL();
            deviceInfo.modelCAM = System.Windows.Application.Current.Properties["CLCameraModel"].ToString();
            deviceInfo.manufacturerCAM = System.Windows.Application.Current.Properties["CLCameraManufacturer"].ToString();
            deviceInfo.portID = 0; 
            // Example: with "Grabber" set to "2", device 0 gets cardID 2; without it, device 3
            // gets cardID 3.
            if (boardID == -1)
            {
                deviceInfo.cardID = device; 
            }
            else
            {
                deviceInfo.cardID = boardID;
            }
            return deviceInfo;
        }catch(Exception)
        {
            // If either camera property is missing, ToString on null throws and fixed fallback
            // strings are returned; here cardID is the device index even when boardID is set.
            return new DeviceInfoCL() { 
                modelCAM = "ValsaRel CL", 
                manufacturerCAM = "Ralsaza GmbH",
                portID = 0,
                cardID = device
        };
        }
    }

    public DeviceInfoGIGE getDeviceInformationGIGE(int device)
    {
        return null;
    }
}
