/*
 * Carries the text of a serial command so CommandSent handlers can see what was written.
 */
using System;

namespace PrireTro.SerialCommunication
{
    public class CommandSentEventArgs : EventArgs
    {
        public string SentCommand { get; private set; } 

        public CommandSentEventArgs(string command)
            :base()
        {
            SentCommand = command;
        }
    }
}
