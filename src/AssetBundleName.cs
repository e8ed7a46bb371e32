/// <summary>
/// The game's bundles. None stands for no bundle.
/// </summary>
public enum AssetBundleName
{
    None,
    VillageHouse
}
