/// <summary>
/// The profile's progress part: start level, level states, unlocked episodes and shop stock.
/// </summary>
public interface IServerProfile
{
    SceneId StartLevel { get; set; }

    TownId.ShopInfo GetTotalShopInfo();

    SceneId.ItemState GetLevelState(SceneId level);

    bool IsEpisodeUnlocked(string episode);
}
