using Obrotro.Cds.CommandQueueInterface;

namespace Obrotro.Dmc.Vda.Plugin
{
    /// <summary>
    /// Base for objects that take commands from the broker. RegisterCommandReceiver binds OnReceive
    /// to the command queue.
    /// </summary>
    abstract public class CommandReceiver
    {
        /// <summary>
        /// The default does nothing, so a receiver that does not override this drops every message
        /// it is given.
        /// </summary>
        virtual public void OnReceive(PluginCommandQueueMessage message)
        {
        }

        /// <summary>
        /// Sends a command to broker
        /// </summary>
        /// <param name="commandName">Name of the command. Cannot be null or empty.</param>
        /// <param name="payload">Payload for the command.</param>
        public static void SendCommand(string commandName, string payload)
        {
            // Sends without the urgent flag.
            SendCommand(commandName, payload, false);
        }

        /// <summary>
        /// Sends a command to broker
        /// </summary>
        /// <param name="commandName">Name of the command. Cannot be null or empty.</param>
        /// <param name="payload">Payload for the command.</param>
        /// <param name="urgent">Indicates the urgency of the command.</param>
        public static void SendCommand(string commandName, string payload, bool urgent)
        {
            PluginCommandQueueMessage message = new PluginCommandQueueMessage(commandName, payload);
            CommandQueue.SendMessageToBroker(message, urgent);
        }
    }
}
