/*
 * A timer stores the current wall-clock second in a shared static field, and a request listener
 * answers HMI server commands by their mapping name. Init hooks OnRequest to the listener. Each
 * incoming command is switched on its Mapping: the two known mappings return the stored second, or
 * 7777 when the command carries a set or write. Unknown mappings and exceptions thrown by a
 * command fail only that command, while an exception outside the loop is rethrown as a
 * server-extension-specific error.
 */
using System;
using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
using TcHmiSrv.Core.Tools.Management;
using System.Threading;



namespace ServerExtensionReadWrite
{
    public class ServerExtensionReadWrite : IServerExtension
    {

        private readonly RequestListener requestListener = new RequestListener();
        /// <summary>
        /// Guards the write of currentSecond in timerMethod.
        /// </summary>
        private static Object myLock = new Object(); 
        //value set by the timer callback
        private static long currentSecond = 0;

        public ServerExtensionReadWrite()
        {
           
        }

        /// <summary>
        /// Invoked by the timer on each tick; the state argument is the null passed to the Timer
        /// constructor, and the stored value is always 0–59.
        /// </summary>
        private static void timerMethod(Object state)
        {
            lock (myLock)
            {

              currentSecond=DateTime.Now.Second;
              
            }
        }

        /// <summary>
        /// As a field initializer, this starts ticking when the extension is constructed, before
        /// Init; first tick after 200 ms, then every 500 ms, so each second is sampled about twice.
        /// </summary>
        Timer timer = new Timer(timerMethod, null, 200, 500);
       
        public ErrorValue Init()
        {
           
            
            // Until this subscription runs, OnRequest receives no commands.
            requestListener.OnRequest += OnRequest;
            

            //No problem occurred => return NO_ERROR
            return ErrorValue.HMI_E_NO_ERROR;
        }

        private void OnRequest(object sender, OnRequestEventArgs e)
        {
            // Global error handling with catches around all logic
            try
            {
                // The collection result stays success; failures are reported on each command's
                // ExtensionResult instead.
                e.Commands.Result = ServerExtensionReadWriteErrorValue.ServerExtensionReadWriteSuccess;

                foreach (Command cmd in e.Commands)
                {
                    try
                    {
                        
                        switch (cmd.Mapping)
                        {

                            case "ReadValueString":

                                if(cmd.IsSet)
                                {
                                  cmd.ReadValue = 7777;
                                }

                                cmd.ReadValue = "dfs";
                            
                                // Later assignments replace earlier ones, so the client gets this
                                // string, e.g. "37" for a last tick at 12:00:37, unless IsSet
                                // swaps it for 7777 below.
                                cmd.ReadValue = currentSecond.ToString();

                                if (cmd.IsSet)
                                {
                                  cmd.ReadValue = 7777;
                                }
                                
                                cmd.ExtensionResult = ServerExtensionReadWriteErrorValue.ServerExtensionReadWriteSuccess;
                                cmd.ResultString = $"ReadValue1 '{cmd.Mapping}' not handled.";

                            break;



                            case "WriteValueInt":
                                // Unlike ReadValueString, the second is returned as a number, not
                                // a string.
                                cmd.ReadValue = currentSecond;

                                if (cmd.IsSet && cmd.WriteValue != null) 
                                {
                                    cmd.ReadValue = 7777;
                                }

                                cmd.ExtensionResult = ServerExtensionReadWriteErrorValue.ServerExtensionReadWriteSuccess;
                                cmd.ResultString = $"WriteValue1 '{cmd.Mapping}' not handled.";

                            break;

                            // The loop continues, so later commands in the same request are still
                            // processed.
                            default:
                                cmd.ExtensionResult = ServerExtensionReadWriteErrorValue.ServerExtensionReadWriteFail; 
                                cmd.ResultString = $"Unknown command '{cmd.Mapping}' not handled.";
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching per command keeps one failing command from aborting the rest.
                        cmd.ExtensionResult = ServerExtensionReadWriteErrorValue.ServerExtensionReadWriteFail;
                        cmd.ResultString = $"Calling command '{cmd.Mapping}' failed! Additional information: {ex.ToString()}";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new TcHmiException(ex.ToString(), ErrorValue.HMI_E_SERVER_EXTENSION_SPECIFIC);
            }
        }
    }
    
    /// <summary>
    /// Codes written to each command's ExtensionResult: 0 for success, 1 for failure.
    /// </summary>
    public static class ServerExtensionReadWriteErrorValue
    {
        /// <summary>
        /// Success. 
        /// </summary>
        public static readonly uint ServerExtensionReadWriteSuccess = 0;

        /// <summary>
        /// Fail. 
        /// </summary>
        public static readonly uint ServerExtensionReadWriteFail = 1;
    }

}
