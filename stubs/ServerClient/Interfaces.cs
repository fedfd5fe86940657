// Stands in for the server client library's interfaces (MagickaServer.Client.Interfaces).
using System.Collections.Generic;
using MagickaServerUtil;

namespace MagickaServer.Client.Interfaces
{
    public interface IBuddy
    {
        AccountId Id { get; }
        string Nick { get; }
        bool FacebookFriend { get; }
    }

    public interface IMagickaHostData
    {
    }

    public interface IClient
    {
        string Address { get; set; }
        ClientStatus Status { get; }
        Result Result { get; }
        Error Error { get; }
        IList<IMagickaHostData> Games { get; }

        void Abort();
        void SearchForGames(AccountId host, string gameVersion);
    }
}
