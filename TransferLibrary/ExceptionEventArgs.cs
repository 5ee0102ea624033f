/*
 * Wraps one exception in an EventArgs so that an event can pass it to its handlers.
 */
namespace TransferLibrary
{
    using System;

    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
