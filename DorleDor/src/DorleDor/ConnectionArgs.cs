/*
 * Event data carrying a camera plugin, whether it is the last camera, and whether the mode is
 * recording or stopped.
 */
using PluginInterface;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorleDor
{
    public class ConnectionArgs : EventArgs
    {
        public ICameraPlugin plugin;
        public bool lastCamera;
        /// <summary>
        /// The mode is set once by the constructor.
        /// </summary>
        public enum Mode { STOPPED, RECORDING };
        public ConnectionArgs.Mode currentMode;

        public ConnectionArgs(ICameraPlugin plugin, ConnectionArgs.Mode mode, bool lastCamera)
        {
            this.plugin = plugin;
            this.lastCamera = lastCamera;
            currentMode = mode; 
        }
    }
}
