namespace Fennelia.Networking
{
    public interface ITeam
    {
        int TeamID { get; }
        int Color { get; }
        string Name { get; }
        
        /// <summary>
        /// The clientID of the client that controls the team.
        /// </summary>
        int Client { get; }

        bool HasClient { get; }

        /// <summary>
        /// Tells whether the given client is the one that controls this team.
        /// </summary>
        bool ControlledByClient(int clientID);

        bool IsPasswordProtected { get; }
        bool IsComputerControlled { get; }

        void SetClient(int client);
        void ClearClient();
    }
}
