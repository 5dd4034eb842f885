/*
 * Event data naming a profile file and whether its configuration should be loaded.
 */
using System;

namespace DorleDor
{
    public class ProfileArgs : EventArgs
    {
        public System.String fileName;
        public bool loadConfig;

        public ProfileArgs(System.String filename, bool loadConfiguration)
        {
            fileName = filename;
            loadConfig = loadConfiguration;
        }
    }
}
