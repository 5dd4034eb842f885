/*
 * Event arguments holding one restart flag, set at construction.
 */
using System;

namespace PluginInterface
{
    public class StopEventArgs : EventArgs
    {
        public bool _restart;
        public StopEventArgs(bool restart)
        {
            _restart = restart;
        }
    }
}
