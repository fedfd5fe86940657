// Stands in for the server client library's buddy record.
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;

namespace MagickaServer.Client.Implementation
{
    public class Buddy : IBuddy
    {
        public AccountId Id { get; private set; }
        public string Nick { get; private set; }
        public bool FacebookFriend { get; private set; }
        public bool IsNew { get; private set; }

        public static IBuddy CreateBuddy(AccountId id, string nick, bool facebookFriend, bool isNew, object data)
        {
            return new Buddy { Id = id, Nick = nick, FacebookFriend = facebookFriend, IsNew = isNew };
        }
    }
}
