/*
 * Holds the status text given to StatusEvent handlers, and ISource declares no members.
 */
using System;

namespace WebCaster.API
{
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string status) { this.Status = status; }
        public string Status { get; }
    }

    public interface ISource
    {
    }
}
