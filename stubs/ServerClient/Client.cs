// Stands in for the matchmaking client: searches the games known to the stand-in, answering a step later.
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;

namespace MagickaServer.Client.Implementation
{
    public class HostData : IMagickaHostData
    {
        public MagickaServerUtil.AccountId Host;
        public string GameVersion;
        public string Name;
    }

    public class Client : IClient
    {
        // Games that hosts have opened; a host or test adds to it.
        public static readonly List<HostData> KnownGames = new List<HostData>();

        private int search;

        public Client()
        {
            this.Address = "127.0.0.1";
            this.Games = new List<IMagickaHostData>();
        }

        public string Address { get; set; }
        public ClientStatus Status { get; private set; }
        public Result Result { get; private set; }
        public Error Error { get; private set; }
        public IList<IMagickaHostData> Games { get; private set; }

        public void Abort()
        {
            if (this.Status == ClientStatus.Running)
            {
                ++this.search;
                this.Finish(Result.Aborted, Error.None);
            }
        }

        public void SearchForGames(MagickaServerUtil.AccountId host, string gameVersion)
        {
            int id = ++this.search;
            this.Status = ClientStatus.Running;
            this.Games = new List<IMagickaHostData>();
            Later.Run(() =>
            {
                if (id != this.search)
                {
                    return;
                }
                if (PlayerAccount.Current == null || !PlayerAccount.Current.LoggedIn)
                {
                    this.Finish(Result.Failed, Error.BadToken);
                    return;
                }
                foreach (HostData game in KnownGames)
                {
                    if (game.Host == host && game.GameVersion == gameVersion)
                    {
                        this.Games.Add(game);
                    }
                }
                this.Finish(Result.Succeeded, Error.None);
            });
        }

        private void Finish(Result result, Error error)
        {
            this.Result = result;
            this.Error = error;
            this.Status = ClientStatus.Finished;
        }
    }
}
