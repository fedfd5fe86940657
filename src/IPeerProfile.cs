using System.Collections.Generic;
using MagickaServer.Client.Interfaces;

/// <summary>
/// What other players see of a profile: the buddy record and the active equips.
/// </summary>
public interface IPeerProfile
{
    IBuddy Buddy { get; }

    bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip item);

    IList<ItemIdEquip> GetActiveEquips();
}
