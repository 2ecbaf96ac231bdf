/*
 * Event arguments that carry one settable integer exit code to handlers.
 */
using System;

namespace NIDV.Infrastructure.Events
{
    public class ShutdownEventArgs : EventArgs
    {
        public int ExitCode { get; set; }
    }
}
