using MagickaServer.Client.Interfaces;
using UnityEngine;

/// <summary>
/// One draggable player in a tavern list.
/// </summary>
public class TavernUserListItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _nameLabel;

    public IBuddy Buddy { get; private set; }

    public void Setup(IBuddy buddy)
    {
        Buddy = buddy;
        _nameLabel.text = buddy.Nick;
        _nameLabel.color = buddy.FacebookFriend ? Utility.FacebookColor : Color.white;
    }
}
