// Stands in for the server client library's helpers (MagickaServer.Client.Utility).
using UnityEngine;

namespace MagickaServer.Client
{
    public static class Utility
    {
        public static MagickaServerUtil.Error ConvertError(NetworkDisconnection disconnection)
        {
            return disconnection == NetworkDisconnection.LostConnection ? MagickaServerUtil.Error.LostConnection : MagickaServerUtil.Error.Disconnected;
        }
    }
}
