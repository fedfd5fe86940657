using UnityEngine;

/// <summary>
/// Sends statistics records for the user; with no statistics service here they are logged.
/// </summary>
public class StatsOwner
{
    private string userId;

    public StatsOwner()
    {
        if (Services.LocalProfile != null)
        {
            this.userId = Services.LocalProfile.GetUserId();
        }
    }

    public void SendData(Stats.Data data)
    {
        Debug.Log("Stats [" + this.userId + "] " + data);
    }

    public void UpdateUserId(string userId)
    {
        this.userId = userId;
    }
}
