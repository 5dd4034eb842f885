/*
 * Polls for attached cameras in a loop and hands each one found to the owning control. The
 * constructor reads the "OperationMode" application property and picks a CL or GigE finder. DoWork
 * runs the loop on whichever thread calls it. Each pass waits on the parent's pause handle, resets
 * the parent's list state, adds each device the finder reports, calls checkListState, then sleeps
 * about 2.5 seconds. requestStop clears the shared flag, which the loop checks after the pause
 * wait and between sleep steps.
 */
using System;
using System.Windows;


namespace DorleDor
{
    public class CameraFinderWorker
    {

        
        public MBControl parent;
        private IDeviceFinder finder;
        /// <summary>
        /// Volatile so that a requestStop from another thread is seen by the running loop.
        /// </summary>
        volatile bool _run;

        public CameraFinderWorker(MBControl main)
        {
            _run = false;
            
            parent = main;

            // If the property is missing or not an int, the exception is only traced and finder
            // stays null. DoWork's first finder call then throws, and that error reaches the
            // message box.
            try
            {
                var temp_mode = (int)Application.Current.Properties["OperationMode"];
                // Enum order decides the choice: CL and COAXPRESS select CL_Finder, while GIGE
                // selects GIGE_Finder.
                if (temp_mode >= (int)DEVICE_TYPE.CL)
                {
                    finder = new CL_Finder();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("CameraFinderWorker: set finder as GIGE_Finder() ");
                    finder = new GIGE_Finder();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("error in CameraFinderWorker: " + e.Message);
            }

        }

        #region methods
        public void requestStop()
        {
            System.Diagnostics.Trace.WriteLine("DeviceFinder request stop!");
            _run = false;
        }

        public bool isRunning()
        {
            return _run;
        }

        public void DoWork()
        {

            System.Diagnostics.Trace.WriteLine("DeviceFinder Thread started!");
            // DoWork sets the flag itself, so requestStop only takes effect once the loop has
            // started.
            _run = true;

            try
            {
               while (_run)
               {

                    // Blocks while the parent holds the handle reset. A stop can arrive during the
                    // wait, hence the recheck before scanning.
                    parent._pauseHandle.WaitOne();
                    
                    if (!_run)
                    {
                        break;
                    }
                
                    parent.setDefaultListState();                    

                    int numDevices = finder.getAvailableDevices();

                    for (int i = 0; i < numDevices; i++)
                    {
                        // The search type is asked for each index. Devices whose type is neither
                        // GIGE nor CL are skipped.
                        if (finder.getSearchType() == DEVICE_TYPE.GIGE)
                        {
                            DeviceInfoGIGE camera = finder.getDeviceInformationGIGE(i);
                            if (camera != null)
                            {
                                parent.AddGIGECameraToList(camera);
                            }
                        }
                        else if (finder.getSearchType() == DEVICE_TYPE.CL)
                        {
                            DeviceInfoCL camera = finder.getDeviceInformationCL(i);
                            if (camera != null)
                            {
                                parent.AddCLCameraToList(camera);
                            }
                        }
                    }

                    parent.checkListState();

                    // 25 steps of 100 ms give 2.5 s between scans, and a stop is noticed within
                    // about 100 ms.
                    for (int i = 0; i < 25; i++) // somewhat splits up sleeping so the program could be closed faster
                    {
                        if (!_run)
                        {
                            break;
                        }
                        
                        System.Threading.Thread.Sleep(100);
                    }
                }

              System.Diagnostics.Trace.WriteLine("DeviceFinder Thread stopped!");

            }
            catch (Exception ex)
            {
                // Any exception ends the loop, and DoWork returns after the box is closed.
                System.Windows.MessageBox.Show(ex.Message + ", DeviceFinderDll." + parent.WRONG_COMMUNICATION_DLL_ERROR, parent.ERROR_STRING, MessageBoxButton.OK, MessageBoxImage.Hand);

            }
        }
        #endregion
    }
}
