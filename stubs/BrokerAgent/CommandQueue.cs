// Stand-in of the broker agent service's command queue (Obrotro.Cds.CommandQueueInterface): the host side
// that carries messages between the broker and the plug-ins. Only the members the plug-in calls, plus the
// two calls by which the host example hands the plug-in its work.
using System;
using System.Collections.Generic;

namespace Obrotro.Cds.CommandQueueInterface
{
    public class PluginCommandQueueMessage
    {
        public PluginCommandQueueMessage(string commandName, string payLoad)
        {
            CommandName = commandName;
            PayLoad = payLoad;
        }

        public string CommandName { get; }

        public string PayLoad { get; }
    }

    public delegate void MessageFromBrokerEventHandler(PluginCommandQueueMessage message);

    public delegate PluginSynchronousMessageResponseList ProcessSynchronousMessageDelegate(PluginSynchronousMessageList message);

    public static class CommandQueue
    {
        private static MessageFromBrokerEventHandler messageFromBroker;
        private static ProcessSynchronousMessageDelegate processSynchronousMessage;

        /// <summary>Sends a message to the broker: here it is written to standard output.</summary>
        public static void SendMessageToBroker(PluginCommandQueueMessage message, bool urgent)
        {
            Console.WriteLine($"TO BROKER{(urgent ? " (urgent)" : "")}: [CommandName={message.CommandName}, Payload={message.PayLoad}]");
        }

        public static void RegisterMessageFromBrokerEventHandler(MessageFromBrokerEventHandler handler)
        {
            messageFromBroker += handler;
        }

        public static void DeRegisterMessageFromBrokerEventHandler(MessageFromBrokerEventHandler handler)
        {
            messageFromBroker -= handler;
        }

        public static void RegisterProcessSynchronousMessageDelegate(ProcessSynchronousMessageDelegate handler)
        {
            processSynchronousMessage = handler;
        }

        /// <summary>Host side: a message from the broker reaches every registered receiver.</summary>
        public static void DeliverMessageFromBroker(PluginCommandQueueMessage message)
        {
            messageFromBroker?.Invoke(message);
        }

        /// <summary>Host side: synchronous messages go to the registered delegate, whose responses come back.</summary>
        public static PluginSynchronousMessageResponseList ProcessSynchronousMessage(PluginSynchronousMessageList message)
        {
            return processSynchronousMessage(message);
        }
    }

    public class PluginSynchronousMessage
    {
        public PluginSynchronousMessage(string commandName, byte[] message)
        {
            CommandName = commandName;
            Message = message;
        }

        public string CommandName { get; }

        public byte[] Message { get; }
    }

    public class PluginSynchronousMessageList
    {
        public List<PluginSynchronousMessage> MessageList { get; set; } = new List<PluginSynchronousMessage>();
    }

    public enum PluginSynchronousMessageSuccessStatus
    {
        OK,
        PluginErrorExecutingCommand
    }

    public class PluginSynchronousMessageResponse
    {
        public PluginSynchronousMessageResponse(PluginSynchronousMessageSuccessStatus status, string message, byte[] response)
        {
            Status = status;
            Message = message;
            Response = response;
        }

        public PluginSynchronousMessageSuccessStatus Status { get; }

        public string Message { get; }

        public byte[] Response { get; }
    }

    public class PluginSynchronousMessageResponseList
    {
        public List<PluginSynchronousMessageResponse> ResponseList { get; set; }
    }
}
