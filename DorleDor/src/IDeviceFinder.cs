/*
 * Device discovery contract: search type, device count, and GigE or CL details by index.
 */
using System.Windows;

public enum DEVICE_TYPE { GIGE, CL, COAXPRESS }

public interface IDeviceFinder
{
	DEVICE_TYPE getSearchType();

    int getAvailableDevices();
    DeviceInfoGIGE getDeviceInformationGIGE(int device);
    DeviceInfoCL getDeviceInformationCL(int device);
}
