/*
 * Keeps every backend address and timing value as compile-time constants, so all callers share one
 * set; a const is copied into each assembly that uses it, so changing one means rebuilding those
 * assemblies.
 */
using UnityEngine;

/// <summary>
/// Single source of truth for backend endpoints and polling cadence.
/// </summary>
public static class NetConfig
{
    /// <summary>
    /// Ends in a slash, unlike the script endpoints below, and SaveUrl continues this same path.
    /// </summary>
    public const string BaseUrl = "https://www.game-service.example/events/game/classic/";
    public const string SyncUrl = "https://www.game-service.example/v2/sync.php";
    public const string SaveUrl = "https://www.game-service.example/events/game/classic/saveCharacterData/";
    public const string OpenUrl = "https://www.game-service.example/v2/open.php";
    public const string VersionUrl = "https://www.game-service.example/v2/version.php";
    public const string StatsUrl = "https://www.game-service.example/v2/stats.php";
    public const string ShopUrl = "https://www.game-service.example/v2/shop.php";
    public const string EquipmentUrl = "https://www.game-service.example/v2/equipment.php";
    public const string BagUrl = "https://www.game-service.example/v2/bag.php";
    public const string CtfUrl = "https://www.game-service.example/v2/ctf.php";
    public const string RebornUrl = "https://www.game-service.example/v2/reborn.php";

    /// <summary>
    /// CtfInterval is about eight times SendInterval (0.5 / 0.06), and PersistInterval is twenty
    /// times CtfInterval.
    /// </summary>
    public const float CtfInterval = 0.5f;
    public const float SendInterval = 0.06f;
    public const float PersistInterval = 10f;

    public const int RemoteMissLimit = 3;
}
