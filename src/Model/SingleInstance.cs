/*
 * Lets one process own a named system event and run a command each time another process signals
 * it. In the first process, Register creates the event, starts waiting on it and returns true;
 * later callers only set the existing event and get false.
 */
using CaptureAndTray.Utils;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace CaptureAndTray.Model
{
    public class SingleInstance
    {
        private static object _commandParameter;

        public static bool Register(string name, ICommand command, object commandParameter)
        {
            _commandParameter = commandParameter;

            EventWaitHandle eventWaitHandle = null;

            bool createdNew = false;

            try
            {
                // Any failure to open the event is taken as the first start, not only a missing
                // event.
                eventWaitHandle = EventWaitHandle.OpenExisting(name);
            }
            catch
            {
                // application runs for the first time
                createdNew = true;
            }

            if(createdNew)
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name);

                // The wait has no timeout and re-arms after each signal, so every Set runs the
                // command on a thread-pool thread with the parameter stored by the latest Register
                // call.
                ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, WaitOrTimerCallback, command, -1, false);

                eventWaitHandle.Close();
            }
            else
            {
                eventWaitHandle.Set();
            }

            return createdNew;
        }

        private static void WaitOrTimerCallback(object command, bool timedOut)
        {
            if (command != null)
            {
                if (((ICommand)command).CanExecute(_commandParameter))
                {
                    ((ICommand)command).Execute(_commandParameter);
                }
            }
        }
    }
}
