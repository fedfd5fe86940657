/// <summary>
/// Result passed to store callbacks; NoError means the request succeeded.
/// </summary>
public enum StoreError
{
    NoError,
    Failed,
    Cancelled,
    InProgress,
    NotSupported
}
