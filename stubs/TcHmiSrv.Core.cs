// Stand-in for the TwinCAT HMI Server's extension SDK (TcHmiSrv.Core), written from the calls in
// src/: only the members that the extension uses, plus RequestListener.LastCreated and
// RequestListener.HandleRequest, through which the server's part hands a request to the listener.
using System;
using System.Collections.Generic;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
using TcHmiSrv.Core.Tools.Management;

namespace TcHmiSrv.Core
{
    /// <summary>
    /// An extension that the server loads and initializes.
    /// </summary>
    public interface IServerExtension
    {
        ErrorValue Init();
    }

    /// <summary>
    /// An error that an extension reports to the server, with its error value.
    /// </summary>
    public class TcHmiException : Exception
    {
        public TcHmiException(string message, ErrorValue errorValue) : base(message)
        {
            ErrorValue = errorValue;
        }

        public ErrorValue ErrorValue { get; }
    }
}

namespace TcHmiSrv.Core.General
{
    /// <summary>
    /// Error values returned to the server.
    /// </summary>
    public enum ErrorValue
    {
        HMI_E_NO_ERROR,
        HMI_E_SERVER_EXTENSION_SPECIFIC
    }
}

namespace TcHmiSrv.Core.Tools.Management
{
    /// <summary>
    /// One command of a request: a read, or a write when it is set.
    /// </summary>
    public class Command
    {
        public string Mapping { get; set; }
        public bool IsSet { get; set; }
        public object WriteValue { get; set; }
        public object ReadValue { get; set; }
        public uint ExtensionResult { get; set; }
        public string ResultString { get; set; }
    }

    /// <summary>
    /// The commands of one request, with the request's overall result.
    /// </summary>
    public class CommandGroup : List<Command>
    {
        public uint Result { get; set; }
    }
}

namespace TcHmiSrv.Core.Listeners.RequestListenerEventArgs
{
    /// <summary>
    /// The request handed to a request listener.
    /// </summary>
    public class OnRequestEventArgs : EventArgs
    {
        public OnRequestEventArgs(CommandGroup commands)
        {
            Commands = commands;
        }

        public CommandGroup Commands { get; }
    }
}

namespace TcHmiSrv.Core.Listeners
{
    /// <summary>
    /// Receives the server's requests for the extension that created it.
    /// </summary>
    public class RequestListener
    {
        public RequestListener()
        {
            LastCreated = this;
        }

        /// <summary>
        /// The listener created last, which the server hands its requests to.
        /// </summary>
        public static RequestListener LastCreated { get; private set; }

        public event EventHandler<OnRequestEventArgs> OnRequest;

        /// <summary>
        /// Hands a request to the handlers attached so far; their exceptions reach the caller.
        /// </summary>
        public void HandleRequest(OnRequestEventArgs e)
        {
            OnRequest?.Invoke(this, e);
        }
    }
}
