// Stands in for the server's part: creates the extension, calls Init() and hands each line of
// standard input to the extension's request listener as one request. Words are commands:
// "Mapping" reads, "Mapping=value" is set with that write value, "Mapping=" is set with none.
using System;
using TcHmiSrv.Core.Listeners;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
using TcHmiSrv.Core.Tools.Management;

var extension = new ServerExtensionReadWrite.ServerExtensionReadWrite();
var listener = RequestListener.LastCreated;
Console.WriteLine($"Init: {extension.Init()}");

string line;
while ((line = Console.ReadLine()) != null)
{
    var commands = new CommandGroup();
    foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        var parts = word.Split('=', 2);
        bool isSet = parts.Length == 2;
        commands.Add(new Command { Mapping = parts[0], IsSet = isSet, WriteValue = isSet && parts[1] != "" ? parts[1] : null });
    }

    listener.HandleRequest(new OnRequestEventArgs(commands));
    Console.WriteLine($"Result: {commands.Result}");
    foreach (var cmd in commands)
    {
        Console.WriteLine($"  {cmd.Mapping}: ReadValue={cmd.ReadValue} ExtensionResult={cmd.ExtensionResult} ResultString={cmd.ResultString}");
    }
}
