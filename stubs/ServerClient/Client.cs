// Stands in for the matchmaking client of the game's server, answering a step later. The server
// checks the account's licence before a search, and this stand-in's licence check always refuses.
using System.Collections.Generic;
using MagickaServer.Client.Interfaces;

namespace MagickaServer.Client.Implementation
{
    public class Client : IClient
    {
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
                bool loggedIn = PlayerAccount.Current != null && PlayerAccount.Current.LoggedIn;
                this.Finish(Result.Failed, loggedIn ? Error.MissingLicense : Error.BadToken);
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
