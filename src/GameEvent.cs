/// <summary>
/// Integer message IDs for game events, grouped by range: 10–12 screen resize stages, 100s screen
/// and shop UI, 300s level and menu flow, 400s rewarded video and Tapjoy results plus purchases,
/// 502 crystal update, 1000 ad view state.
/// </summary>
public class GameEvent : MessageEvent
{
  public static readonly int SCREEN_RESIZE = 10;

  public static readonly int PRE_PRE_SCREEN_RESIZE = 12;

  public static readonly int PRE_SCREEN_RESIZE = 11;

  public static readonly int BEGIN_SCREEN_START_HIDE = 100;

  public static readonly int SHOP_SHOW = 110;

  public static readonly int SHOP_HIDE = 111;

  public static readonly int START_LEVEL = 300;

  public static readonly int START_MENU = 301;

  public static readonly int BEGIN_SCREEN_HIDE = 302;

  public static readonly int REWARDED_VIDEO_COMPLETE = 400;

  public static readonly int REWARDED_VIDEO_FAIL = 401;

  public static readonly int REWARDED_VIDEO_DISMISS = 402;

  public static readonly int TAPJOY_FAIL = 403;

  public static readonly int BUY_BARRIER = 413;

  public static readonly int BUY_LOCATION = 414;

  public static readonly int SET_CRYSTAL = 502;

  public static readonly int SET_STATE_ADS_VIEW = 1000;
}
