/*
 * Small EventArgs classes that carry a single value, or a pair of flags, for plugin events; each
 * constructor stores its arguments unchanged in public fields.
 */
using System;

namespace PluginInterface
{
    // specialized events for often used parameters
    #region 
    public class ValueArgs : EventArgs
    {
        public double _value;
        public ValueArgs(double value)
        {
            _value = value;
        }
    }

    public class BooleanArgs : EventArgs
    {
        public bool _value;
        public BooleanArgs(bool value)
        {
            _value = value;
        }
    }

    public class DisableUIArgs : EventArgs
    {
        public bool _disable;
        public bool _allowDisconnect;
        public DisableUIArgs(bool disable, bool allowDisconnect)
        {
            _disable = disable;
            _allowDisconnect = allowDisconnect;
        }
    }
    
    public class StringArgs : EventArgs
    {
        public string _value;
        public StringArgs(string value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// additional eventargs class
    /// </summary>
    public class LongArgs : EventArgs
    {
        public long value;
        public LongArgs(long value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Carried by the stopSelectedMode and startSelectedMode plugin events to name the mode to stop
    /// or start.
    /// </summary>
    public class AppModeArgs : EventArgs
    {
        public enum AppMode { LIVE = 0, RECORD = 1, NONE = 2 };
        /// <summary>
        /// The constructor always overwrites this NONE default, since it is the only way to create
        /// the object.
        /// </summary>
        public AppMode _mode = AppMode.NONE;
        public AppModeArgs(AppMode mode)
        {
            _mode = mode;
        }
    }
    #endregion
}
