/*
 * Gives static, named access to the scene's managers through Reference's type-keyed cache. Each
 * property calls FindAndCacheComponent for one component type. The first read searches the loaded
 * objects, and later reads return the cached instance until a Reference instance is destroyed or
 * Clear is called. When no such component exists, the property returns null, and that miss is not
 * cached, so every later read searches again.
 */
using APath;

public class Ref : Reference
{
    public static AppManager app
    {
        get { return FindAndCacheComponent <AppManager> (); }
    }

    public static LevelManager level
    {
        get { return FindAndCacheComponent <LevelManager> (); }
    }

    public static GridLevel gridLevel
    {
        get { return FindAndCacheComponent <GridLevel> (); }
    }

    public static SpawnPool pool
    {
        get { return FindAndCacheComponent <SpawnPool> (); }
    }

    /// <summary>
    /// Can be null when no MessageManager is loaded, which is why MusicPlayer.Start checks it
    /// before listening.
    /// </summary>
    public static MessageManager mess
    {
        get { return FindAndCacheComponent <MessageManager> (); }
    }

    public static LevelCamera levelCamera
    {
        get { return FindAndCacheComponent <LevelCamera> (); }
    }

    public static LevelPathFinder path
    {
        get { return FindAndCacheComponent <LevelPathFinder> (); }
    }

    public static tk2dCamera tk2dCamera
    {
        get { return FindAndCacheComponent <tk2dCamera> (); }
    }

    public static Sounds sound
    {
        get { return FindAndCacheComponent <Sounds> (); }
    }

    public static AudioManager audioManager
    {
        get { return FindAndCacheComponent <AudioManager> (); }
    }

    public static StorageProperty storage
    {
        get { return FindAndCacheComponent <StorageProperty> (); }
    }

    public static MenuManager menu
    {
        get { return FindAndCacheComponent <MenuManager> (); }
    }

    public static MusicPlayer music
    {
        get { return FindAndCacheComponent <MusicPlayer>(); }
    }

    public static AchievementsManager achi
    {
        get { return FindAndCacheComponent <AchievementsManager>(); }
    }

    public static StartTimeBonusManager startTimeBonus
    {
        get { return FindAndCacheComponent<StartTimeBonusManager>(); }
    }

    public static ShopManager iap
    {
        get { return FindAndCacheComponent <ShopManager>(); }
    }

    public static SocialManager social
    {
        get { return FindAndCacheComponent <SocialManager>(); }
    }

    /// <summary>
    /// Read by MusicPlayer on each ads state event, which treats a null here as no view showing.
    /// </summary>
    public static AdsManager ads
    {
        get { return FindAndCacheComponent <AdsManager>(); }
    }

    /// <summary>
    /// Read alongside ads in the same check, with the same null handling.
    /// </summary>
    public static TapjoyManager tapjoy
    {
        get { return FindAndCacheComponent <TapjoyManager>(); }
    }

    public static tk2dUIManager uiManager
    {
        get { return FindAndCacheComponent <tk2dUIManager> (); }
    }
}
