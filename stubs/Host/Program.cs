// Host example: a stand-in of the VDA broker agent service, doing its part and no more. It creates the
// Director plug-in, starts it, hands it one request a line from standard input, and stops it at the end:
//   sync <CommandName> [<payload file>]      a synchronous Director command; the file holds DataContract XML
//   send <CommandName> <payload text>        a message from the broker to the registered command receivers
//   event <EventName> [<Field>=<value> ...]  a session event: AppKilled, AppLaunch, PrepareSession, Logon,
//                                            LogonComplete, Connect, Disconnect, Reconnect, PreLogoff, Terminate
// Replies go to standard output, the plug-in's traces to standard error.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Obrotro.Cds.CommandQueueInterface;
using Obrotro.Dmc.Vda.Plugin;

var plugin = new DirectorVdaPlugin();
plugin.StartPlugin();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.FirstOrDefault())
        {
            case "sync":
                var request = new PluginSynchronousMessageList();
                request.MessageList.Add(new PluginSynchronousMessage(words[1], words.Length > 2 ? File.ReadAllBytes(words[2]) : new byte[0]));
                foreach (PluginSynchronousMessageResponse response in CommandQueue.ProcessSynchronousMessage(request).ResponseList)
                {
                    Console.WriteLine($"{response.Status} {response.Message}: {Encoding.UTF8.GetString(response.Response)}");
                }
                break;
            case "send":
                CommandQueue.DeliverMessageFromBroker(new PluginCommandQueueMessage(words[1], string.Join(" ", words.Skip(2))));
                break;
            case "event":
                Type handlerType = typeof(CommandQueue).Assembly.GetType($"Obrotro.Cds.CommandQueueInterface.{words[1]}EventHandler", true);
                object notification = Activator.CreateInstance(handlerType.GetMethod("Invoke").GetParameters()[0].ParameterType);
                foreach (string[] field in words.Skip(2).Select(word => word.Split('=', 2)))
                {
                    PropertyInfo property = notification.GetType().GetProperty(field[0]);
                    property.SetValue(notification, Convert.ChangeType(field[1], property.PropertyType));
                }
                SessionNotifications.Raise(handlerType, notification);
                break;
            case null:
                break;
            default:
                Console.WriteLine($"Unknown request: {line}");
                break;
        }
    }
    catch (Exception exception)
    {
        Exception cause = exception is TargetInvocationException ? exception.InnerException : exception;
        Console.WriteLine($"Exception: {cause.GetType().Name}: {cause.Message}");
    }
}

plugin.StopPlugin();
