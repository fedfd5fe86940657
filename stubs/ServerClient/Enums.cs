// Stands in for the server library's enums (MagickaServerUtil, .Data and the client interfaces).
namespace MagickaServerUtil
{
    // Why a connection ended or was stopped.
    public enum Error
    {
        None,
        LostConnection,
        Disconnected,
        WarnHostButton,
    }
}

namespace MagickaServerUtil.Data
{
    // Each value has a language file named after it.
    public enum Language
    {
        English,
        German,
    }
}

namespace MagickaServer.Client.Interfaces
{
    public enum ClientStatus
    {
        Idle,
        Running,
        Finished,
    }

    public enum Result
    {
        None,
        Succeeded,
        Failed,
        Aborted,
    }

    // Why a client request failed.
    public enum Error
    {
        None,
        MissingLicense,
        BadToken,
    }
}
