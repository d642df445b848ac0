/*
 * Event arguments that carry an invocation message together with its source and category as plain
 * strings.
 */
using MILEVIA.AppCore.Messaging;
using System;

namespace MILEVIA.AppCore.Events
{
    public class StationEventArgs : EventArgs
    {
        public string Source { get; set; }
        public string Category { get; set; }
        public IInvokationMessage Message { get; set; }
    }
}
