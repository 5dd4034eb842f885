using System;
using System.Linq;
using System.Windows.Controls;


namespace PluginInterface
{
     /// <summary>
     /// Describes the supported export modes.
     /// <remarks>
     /// RAW means that the selected format ( see getSupportedFormats()) only supports RAW format .
     /// NORMAL means that the selected format supports non RAW formats (e.g. a bitmap standard, which supports .jpg or gif.)
     /// BOTH means that the selected format surpports both of them.
     /// </remarks>
     /// 
     /// </summary>
    public enum SUPPORTED_EXPORT_MODE { RAW=0, NORMAL=1, BOTH=2 };

    /// <summary>
    /// Interface that describes the functions every export plugin module has to implement.
    /// </summary>
    public interface IExportPlugin
    {
        /// <summary>
        /// Initialization function, which should be used for initializing hardware specific data and not this constructor.
        /// This construvtor is called before the property page and the controls will be registred. That's why the properties inside
        /// the initialize() function may not be available.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Class deconstructor in case of dispose event.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Returns the advanced usercontrol, which will open if the user is pressing the settings button.
        /// </summary>
        /// <returns>usercontrol object if available or null if no options set.</returns>
        UserControl getUserControl();

        /// <summary>
        /// Getter for the plugin type.
        /// </summary>
        /// <returns>Name of the plugin type.</returns>
        string getPluginType();

        /// <summary>
        /// Getter for the export plugin info.
        /// </summary>
        /// <param name="extendendPluginInfo">extended info fiel of the plugin.</param>
        /// <returns>one liner plugin info.</returns>
        string getPluginInfo(ref string extendendPluginInfo);

        /// <summary>
        /// Initializes the export function after the user interface selecting all the settings. This function, will be called if the user is pressing the "start export" button
        /// foreach selected plugin.
        /// </summary>
        /// <param name="info">Structure, which contains all needed export informations.</param>
        /// <returns>Returns 0 if no errors occured. Returns -1 if any export error occured. Returns -2 for file not found eror and returns -3 if sharing mode violation occured.</returns>
        int init(ExportInformation info);

        /// <summary>
        /// Called foreach image to be exported.
        /// </summary>
        /// <param name="data">Bitmap data of the current image.</param>
        /// <param name="datasize">datasize of the image pointed to by the data pointer.</param>
        /// <param name="fileName">Returns the name of the saved files.</param>
        /// <returns>returns -1 if export error has occured, -2 if file not found and -3 if sharing violation occured. returns 0 if no error was discovered</returns>
        int addImage(IntPtr data, int datasize, ref string fileName);

        /// <summary>
        /// Called to get the available data output formats which are presented in the user interface.
        /// </summary>
        /// <returns>Returns a string with a user defined output format. If there are more than one format desired, these
        /// can be seperated using a semicolon.</returns>
        string getSupportedFormats();

        /// <summary>
        /// Gets if this plugin exports raw data.
        /// </summary>
        /// <returns>Returns true, if this plugin is exporting raw data. Returns false, if not.</returns>
        bool isRAWFormat();

        /// <summary>
        /// Gets if this plugin supports exporting to a video container file.
        /// </summary>
        /// <returns>Returns true, if this plugin is supporting exporting to video container files. Returns false, if the plugin is not supporting such features.</returns>
        bool isContainerFormat();

        /// <summary>
        /// Called from the main module to check if all needed optiones are set.It is called from the mainwindow if the export button is pressed for each selected export plugin module.
        /// </summary>
        /// <returns>Retruns true, if the export opetions are correctly set. Returns false, if the export options are not correctly set.</returns>
        bool optionsSet();

        /// <summary>
        /// Called from the mainmodule to set the parenthandle. Using this handle, the export modules can create user interface animations. If a export module can open user interfaces, e.g. 
        /// a export Window to set special parameters, the handle is necessary to ensure that the opened window is alleays in front of the main window. The handle 
        /// will be set to zero, if the start button is pressed right after a file has been opened. Don't try to show any UI content in this case.
        /// </summary>
        void setParentHandle(IntPtr handle);

        /// <summary>
        /// Called from the main module to close the file after the export process is finished.
        /// </summary>
        /// <returns>Returns -2 if file not found, -1 if export error has occured, -3 if share violation occured. returns 0 if no error.</returns>
        int close(bool displayImages);

        /// <summary>
        /// crate a copy of the file, which should be closed on export of the export manager.
        /// </summary>
        /// <returns></returns>
        IExportPlugin copyPlugin();
        
    }
}
