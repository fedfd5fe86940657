/*
 * Keeps one player's profile in memory and in a single PlayerPrefs string. Load builds a fresh
 * profile through Reset and then overwrites it from the saved Base64 string if one exists. The
 * mutators change only memory, so nothing persists until Save or SendUpdate runs. Base64Encode
 * writes a binary layout that Base64Decode reads back in the same order, mapping stored names back
 * to item and scene assets. One object serves both as the progress view and as the view other
 * players get.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

/// <summary>
/// The player's own profile: money, items, equips, level progress, buddies and online settings.
/// Kept in PlayerPrefs as Base64 of a binary stream.
/// </summary>
public class LocalProfile : IServerProfile, IPeerProfile
{
    private const string PrefsKey = "LocalProfile";
    /// <summary>
    /// Written as the first byte of every encoding; Base64Decode reads it and does not check it.
    /// </summary>
    private const byte Version = 1;
    /// <summary>
    /// The money Reset gives a new profile.
    /// </summary>
    private const int StartMoney = 200;
    /// <summary>
    /// Reset unlocks this episode, so even a fresh profile has one.
    /// </summary>
    private const string FirstEpisode = "Episode1";

    private Guid userId;
    private int money;
    private string nick;
    private AccountId lastJoinedHost;
    private FacebookOption facebookSettings;
    private SceneId startLevel;
    private ItemIdUse useItem;
    private readonly List<ItemId> unlockedItems = new List<ItemId>();
    /// <summary>
    /// Held count per consumable. ConsumeItem removes an entry rather than keeping it at zero.
    /// </summary>
    private readonly Dictionary<ItemId, int> consumables = new Dictionary<ItemId, int>();
    /// <summary>
    /// One item per slot type; ReplaceEquip routes the Item slot to useItem instead of this map.
    /// </summary>
    private readonly Dictionary<EquipableItem.ItemType, ItemIdEquip> equips = new Dictionary<EquipableItem.ItemType, ItemIdEquip>();
    // Unlocked levels, each with its packed state.
    private readonly Dictionary<string, SceneId.ItemState> levels = new Dictionary<string, SceneId.ItemState>();
    /// <summary>
    /// Episode names; IsEpisodeUnlocked tests membership.
    /// </summary>
    private readonly List<string> episodes = new List<string>();
    /// <summary>
    /// AddToFriends and AddToBlacklist first remove the id from all three lists, so a buddy added
    /// that way sits on one list only.
    /// </summary>
    private readonly List<IBuddy> friends = new List<IBuddy>();
    private readonly List<IBuddy> blacklist = new List<IBuddy>();
    private readonly List<IBuddy> recent = new List<IBuddy>();

    private LocalProfile()
    {
        // The constructor is private; instances come from Load.
        this.Reset();
    }

    /// <summary>
    /// The saved profile, or a fresh one when nothing was saved.
    /// </summary>
    public static LocalProfile Load()
    {
        LocalProfile profile = new LocalProfile();
        string data = PlayerPrefs.GetString(PrefsKey, string.Empty);
        // An empty string means nothing was saved, and the fresh profile, with a new user id, is
        // returned.
        if (data.Length > 0)
        {
            // A record without the full flag stops after the items, so the user id, nick and the
            // rest keep Reset's values.
            profile.Base64Decode(data);
        }
        return profile;
    }

    #region Properties
    public int Money
    {
        get
        {
            return this.money;
        }
        set
        {
            this.money = value;
        }
    }

    public SceneId StartLevel
    {
        get
        {
            return this.startLevel;
        }
        set
        {
            this.startLevel = value;
        }
    }

    public FacebookOption FacebookSettings
    {
        get
        {
            return this.facebookSettings;
        }
        set
        {
            this.facebookSettings = value;
        }
    }

    public string LastUsedNick
    {
        get
        {
            return this.nick;
        }
        set
        {
            this.nick = value;
        }
    }

    public AccountId LastJoinedHost
    {
        get
        {
            return this.lastJoinedHost;
        }
        set
        {
            this.lastJoinedHost = value;
        }
    }

    public IBuddy Buddy
    {
        get
        {
            // A new buddy record is built from the user id and nick on each read.
            return MagickaServer.Client.Implementation.Buddy.CreateBuddy(new AccountId(this.userId), this.nick, false, false, null);
        }
    }
    #endregion

    #region Items
    public bool IsUnlocked(ItemId item)
    {
        // A consumable counts as unlocked while at least one is held; any other item needs to be
        // in unlockedItems.
        return item.IsConsumable ? this.GetConsumeCount(item) > 0 : this.unlockedItems.Contains(item);
    }

    public int GetConsumeCount(ItemId item)
    {
        int count;
        // TryGetValue leaves count at 0 for an item not held.
        this.consumables.TryGetValue(item, out count);
        return count;
    }

    public void UnlockItem(ItemId item)
    {
        // Unlocking an item again changes nothing.
        if (!this.unlockedItems.Contains(item))
        {
            this.unlockedItems.Add(item);
        }
    }

    public void AddConsumable(ItemId item, int count)
    {
        // Adds to the current count: holding 2 and adding 3 gives 5. The _maxCount limit is not
        // applied here; ItemId.CanAddToConsumeCount reports it.
        this.consumables[item] = this.GetConsumeCount(item) + count;
    }

    /// <summary>
    /// Uses up one; the last one also leaves the use slot.
    /// </summary>
    public void ConsumeItem(ItemIdUse item)
    {
        int count = this.GetConsumeCount(item) - 1;
        // Holding 3 leaves 2. Holding 1 reaches 0, so the entry is removed.
        if (count > 0)
        {
            this.consumables[item] = count;
            return;
        }
        this.consumables.Remove(item);
        // Clearing the slot stops GetActiveUseItems from returning an item none of which is held.
        if (this.useItem == item)
        {
            this.useItem = null;
        }
    }

    /// <summary>
    /// Puts item in the slot of type; null empties it. The Item slot is the use item's.
    /// </summary>
    public void ReplaceEquip(EquipableItem.ItemType type, ItemIdEquip item)
    {
        // For the Item slot the item argument is ignored and the use item is cleared;
        // ActivateUseItem sets it.
        if (type == EquipableItem.ItemType.Item)
        {
            this.useItem = null;
        }
        else if (item == null)
        {
            this.equips.Remove(type);
        }
        else
        {
            this.equips[type] = item;
        }
    }

    public void ActivateUseItem(ItemIdUse item)
    {
        this.useItem = item;
    }

    public bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip item)
    {
        ItemIdEquip active;
        // An empty slot gives false, even when item is null.
        return this.equips.TryGetValue(type, out active) && active == item;
    }

    public IList<ItemIdEquip> GetActiveEquips()
    {
        // A copy, so callers cannot change the slots through it.
        return new List<ItemIdEquip>(this.equips.Values);
    }

    public IList<ItemIdUse> GetActiveUseItems()
    {
        List<ItemIdUse> list = new List<ItemIdUse>();
        if (this.useItem != null)
        {
            list.Add(this.useItem);
        }
        return list;
    }

    /// <summary>
    /// Permanent items, then the consumables held.
    /// </summary>
    public IList<ItemId> GetAllUnlockedItems()
    {
        List<ItemId> list = new List<ItemId>(this.unlockedItems);
        // Consumable keys follow dictionary order. An item that is both unlocked and held as a
        // consumable appears twice.
        list.AddRange(this.consumables.Keys);
        return list;
    }

    public IList<ItemIdMagic> GetUnlockedMagics()
    {
        List<ItemIdMagic> list = new List<ItemIdMagic>();
        foreach (ItemId item in this.unlockedItems)
        {
            // Only permanent items are checked; a magic held only as a consumable is not returned.
            if (item is ItemIdMagic)
            {
                list.Add((ItemIdMagic)item);
            }
        }
        return list;
    }

    /// <summary>
    /// The stock of every town's shop together.
    /// </summary>
    public TownId.ShopInfo GetTotalShopInfo()
    {
        TownId.ShopInfo total = new TownId.ShopInfo();
        // Loads every TownId under the Resources folder Towns on each call.
        foreach (TownId town in Resources.LoadAll<TownId>("Towns"))
        {
            total.Add(town.Shop);
        }
        return total;
    }
    #endregion

    #region Levels
    public SceneId.ItemState GetLevelState(SceneId level)
    {
        SceneId.ItemState state;
        // Keyed by the scene asset's name; a level that is not unlocked yields the enum's default
        // value.
        this.levels.TryGetValue(level.name, out state);
        return state;
    }

    public void UnlockLevel(SceneId scene)
    {
        // An existing entry is kept, so unlocking again does not reset that level's state.
        if (!this.levels.ContainsKey(scene.name))
        {
            this.levels.Add(scene.name, SceneId.ItemState.None);
        }
    }

    public void UnlockAllLevels()
    {
        foreach (SceneId scene in Resources.LoadAll<SceneId>("Scenes"))
        {
            this.UnlockLevel(scene);
        }
    }

    public bool IsEpisodeUnlocked(string episode)
    {
        return this.episodes.Contains(episode);
    }
    #endregion

    #region Buddies
    public IList<IBuddy> GetFriendlyBuddies()
    {
        // The live list, not a copy; changes made through it are saved with the profile.
        return this.friends;
    }

    public IList<IBuddy> GetBlacklistedBuddies()
    {
        return this.blacklist;
    }

    public IList<IBuddy> GetSavedBuddies()
    {
        return this.recent;
    }

    public void AddToFriends(IBuddy buddy)
    {
        this.RemoveBuddy(buddy);
        this.friends.Add(buddy);
    }

    public void AddToBlacklist(IBuddy buddy)
    {
        this.RemoveBuddy(buddy);
        this.blacklist.Add(buddy);
    }

    /// <summary>
    /// Takes the buddy with buddy's id off every list; null does nothing.
    /// </summary>
    public void RemoveBuddy(IBuddy buddy)
    {
        if (buddy != null)
        {
            // Matches on Id, not on the object passed in.
            Predicate<IBuddy> same = b => b.Id == buddy.Id;
            this.friends.RemoveAll(same);
            this.blacklist.RemoveAll(same);
            this.recent.RemoveAll(same);
        }
    }

    public void ClearAllFacebookFriends()
    {
        // Only friends and blacklist are cleared; entries in recent with the Facebook flag stay.
        this.friends.RemoveAll(b => b.FacebookFriend);
        this.blacklist.RemoveAll(b => b.FacebookFriend);
    }

    /// <summary>
    /// Keeps the changed buddy lists.
    /// </summary>
    public void SendUpdate()
    {
        // Writes the whole profile, not just the buddies.
        this.Save();
    }
    #endregion

    #region Saving
    public string GetUserId()
    {
        return this.userId.ToString();
    }

    /// <summary>
    /// A fresh profile with a new user id; the saved one is deleted.
    /// </summary>
    public void Clear()
    {
        // Reset draws a new Guid, so the user id changes as well.
        this.Reset();
        PlayerPrefs.DeleteKey(PrefsKey);
        PlayerPrefs.Save();
    }

    public bool Save()
    {
        try
        {
            // Save always writes the Full mode.
            PlayerPrefs.SetString(PrefsKey, this.Base64Encode(ProfileSerializeMode.Full));
            PlayerPrefs.Save();
            return true;
        }
        catch (IOException e)
        {
            Debug.LogWarning("Could not save the profile: " + e.Message);
            return false;
        }
    }

    public string Base64Encode(ProfileSerializeMode mode)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // Full adds identity, settings, level states, episodes and buddies; otherwise only money
        // and items are written.
        bool full = mode == ProfileSerializeMode.Full;
        writer.Write(Version);
        // Three flags in one byte: full record, use item present, start level present.
        // Base64Decode reads them as flags 0, 1 and 2.
        Utility.WriteByteFlags(writer, full, this.useItem != null, this.startLevel != null);
        writer.Write(this.money);
        LocalProfile.WriteNames(writer, this.unlockedItems);
        // Equips are stored only by name; Base64Decode finds each slot again from the item's
        // prefab type.
        LocalProfile.WriteNames(writer, this.equips.Values);
        Utility.WriteLength(writer, this.consumables.Count);
        foreach (KeyValuePair<ItemId, int> pair in this.consumables)
        {
            writer.Write(pair.Key.name);
            // Counts use the same WriteLength form as list lengths.
            Utility.WriteLength(writer, pair.Value);
        }
        if (this.useItem != null)
        {
            writer.Write(this.useItem.name);
        }
        if (full)
        {
            writer.Write(this.userId.ToByteArray());
            writer.Write(this.nick ?? string.Empty);
            // Written even when no host was joined, so the layout stays fixed.
            writer.Write(this.lastJoinedHost.Id.ToByteArray());
            // Stored as one byte.
            writer.Write((byte)this.facebookSettings);
            if (this.startLevel != null)
            {
                writer.Write(this.startLevel.name);
            }
            Utility.WriteLength(writer, this.levels.Count);
            foreach (KeyValuePair<string, SceneId.ItemState> pair in this.levels)
            {
                writer.Write(pair.Key);
                // Each state is stored as an int.
                writer.Write((int)pair.Value);
            }
            LocalProfile.WriteNames(writer, this.episodes);
            LocalProfile.WriteBuddies(writer, this.friends);
            LocalProfile.WriteBuddies(writer, this.blacklist);
            LocalProfile.WriteBuddies(writer, this.recent);
        }
        writer.Flush();
        // Base64 lets the binary data be stored as a PlayerPrefs string.
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Reads what Base64Encode wrote; items unknown to the database are dropped.
    /// </summary>
    private void Base64Decode(string data)
    {
        BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(data)));
        // Item names are resolved through a StaticDatabase; an unknown name is still read, so the
        // stream stays aligned, and is then dropped.
        StaticDatabase database = new StaticDatabase();
        // The version byte is skipped without a check.
        reader.ReadByte();
        bool[] flags = Utility.ReadByteFlags(reader);
        this.money = reader.ReadInt32();
        this.unlockedItems.Clear();
        foreach (string name in LocalProfile.ReadNames(reader))
        {
            ItemId item = database.GetItem(name);
            if (item != null)
            {
                this.unlockedItems.Add(item);
            }
        }
        this.equips.Clear();
        foreach (string name in LocalProfile.ReadNames(reader))
        {
            ItemIdEquip item = database.GetItem(name) as ItemIdEquip;
            if (item != null)
            {
                // The slot comes from the item's prefab type, so two saved equips of one type
                // leave the later one.
                this.equips[item.ItemPrefab.Type] = item;
            }
        }
        this.consumables.Clear();
        for (int i = Utility.ReadLength(reader); i > 0; i--)
        {
            ItemId item = database.GetItem(reader.ReadString());
            // The count is read even for an unknown item, keeping the stream aligned.
            int count = Utility.ReadLength(reader);
            if (item != null)
            {
                this.consumables[item] = count;
            }
        }
        // A name that is unknown or not an ItemIdUse leaves the slot empty.
        this.useItem = flags[1] ? database.GetItem(reader.ReadString()) as ItemIdUse : null;
        if (!flags[0])
        {
            // A record without the full flag ends here; the identity fields keep Reset's values.
            return;
        }
        this.userId = new Guid(reader.ReadBytes(16));
        this.nick = reader.ReadString();
        this.lastJoinedHost = new AccountId(new Guid(reader.ReadBytes(16)));
        this.facebookSettings = (FacebookOption)reader.ReadByte();
        // The scene is loaded by the Resources path Scenes plus its name; a missing asset gives
        // null.
        this.startLevel = flags[2] ? Resources.Load<SceneId>("Scenes/" + reader.ReadString()) : null;
        this.levels.Clear();
        // Level states are restored by name without checking that the scene still exists.
        for (int i = Utility.ReadLength(reader); i > 0; i--)
        {
            string level = reader.ReadString();
            this.levels[level] = (SceneId.ItemState)reader.ReadInt32();
        }
        this.episodes.Clear();
        this.episodes.AddRange(LocalProfile.ReadNames(reader));
        LocalProfile.ReadBuddies(reader, this.friends);
        LocalProfile.ReadBuddies(reader, this.blacklist);
        LocalProfile.ReadBuddies(reader, this.recent);
    }

    private void Reset()
    {
        // A new random id on each Reset.
        this.userId = Guid.NewGuid();
        this.money = StartMoney;
        this.nick = null;
        this.lastJoinedHost = AccountId.Invalid;
        this.facebookSettings = FacebookOption.None;
        this.startLevel = null;
        this.useItem = null;
        this.unlockedItems.Clear();
        this.consumables.Clear();
        this.equips.Clear();
        this.levels.Clear();
        this.episodes.Clear();
        this.episodes.Add(FirstEpisode);
        this.friends.Clear();
        this.blacklist.Clear();
        this.recent.Clear();
    }

    private static void WriteNames<T>(BinaryWriter writer, ICollection<T> items)
    {
        Utility.WriteLength(writer, items.Count);
        foreach (T item in items)
        {
            UnityEngine.Object asset = item as UnityEngine.Object;
            // Assets are written by asset name and anything else by ToString, as for the episode
            // strings.
            writer.Write(asset != null ? asset.name : item.ToString());
        }
    }

    private static List<string> ReadNames(BinaryReader reader)
    {
        List<string> names = new List<string>();
        for (int i = Utility.ReadLength(reader); i > 0; i--)
        {
            names.Add(reader.ReadString());
        }
        return names;
    }

    /// <summary>
    /// The Facebook flags of a list go first, packed eight to a byte, then id and nick of each.
    /// </summary>
    private static void WriteBuddies(BinaryWriter writer, List<IBuddy> buddies)
    {
        Utility.WriteBoolArray(writer, buddies.ConvertAll(b => b.FacebookFriend).ToArray(), true);
        foreach (IBuddy buddy in buddies)
        {
            writer.Write(buddy.Id.Id.ToByteArray());
            writer.Write(buddy.Nick ?? string.Empty);
        }
    }

    private static void ReadBuddies(BinaryReader reader, List<IBuddy> buddies)
    {
        // Cleared first, so decoding replaces each list rather than appending.
        buddies.Clear();
        // The number of flags read gives the buddy count, so each flag must be followed by exactly
        // one id and one nick.
        foreach (bool facebook in Utility.ReadBoolArray(reader, 0, true))
        {
            // Sixteen bytes is the size of a Guid.
            AccountId id = new AccountId(new Guid(reader.ReadBytes(16)));
            buddies.Add(MagickaServer.Client.Implementation.Buddy.CreateBuddy(id, reader.ReadString(), facebook, false, null));
        }
    }
    #endregion
}
