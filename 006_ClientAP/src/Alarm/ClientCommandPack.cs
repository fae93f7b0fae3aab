using System.Collections.Generic;
using valderen.Dravonix.Remote;

namespace ClientAP.Alarm
{
    /// <summary>
    /// The commands of this computer on the client side: the server's ClientExecute, keyed to the
    /// computer ID the client registered with.
    /// </summary>
    public class ClientCommandPack : ClientExecute
    {
        public ClientCommandPack() : base(0)
        {
        }

        public void Initial(int ComputerID)
        {
            this.ComputerID = ComputerID;
        }

        /// <summary>
        /// Valid once a registered computer ID is set.
        /// </summary>
        public bool IsValid()
        {
            return this.ComputerID > 0;
        }

        public List<CommandExchange> QueryCommand()
        {
            return GetTrackCommand();
        }

        /// <summary>
        /// The download is over once the item has reached DownloadFinish or any later status.
        /// </summary>
        public bool IsDownloadFinish(int CommandID)
        {
            ClientCommandItem item = GetCommandItem(CommandID);
            return item.IsValid() && item.Status >= ClientCommandStatus.DownloadFinish;
        }

        public void Update(CommandExchange exchange)
        {
            Update(exchange, false);
        }

        /// <summary>
        /// Adds a command synced from the server at the status its update package recorded.
        /// </summary>
        public void Sync(int CommandID, ClientCommandStatus Status)
        {
            Add(CommandID);
            UpdateClientCommandStatus(CommandID, Status);
        }
    }
}
