/*
 * Controls scenes, the Escape key and app pause for the game, and builds the pixel-shatter effect
 * and level colours. The static helpers reset Time.timeScale before loading a scene and record in
 * _isMenu whether the menu or the game was requested. SetLockGui turns the tk2d UI on and off; ad
 * callbacks use it, and every scene load unlocks it.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[System.Serializable]
public class AppManager : MonoBehaviourExtension {
    /// <summary>
    /// A spectrum texture: each column gives one level's colour, read from row 1.
    /// </summary>
    [SerializeField]
    public Texture2D spector;
    
    public GameObject pixel8;
    public GameObject pixelScore;
    public GameObject crystal;
    
    public static readonly int PIXEL_UNIT_SIZE = 8;
    
    public static readonly string SCENE_GAME = "Main";
    public static readonly string SCENE_MENU = "Menu";
    
    /// <summary>
    /// Static, so the value outlives scene reloads.
    /// </summary>
    private static bool _isFirstStart = true;
    private static bool _isMenu = true;
    
    #region private start
    /// <summary>
    /// Keeps the screen awake, clears Reference, then pauses the level until
    /// OnCompleteShowLevelScreen starts play.
    /// </summary>
    void OnAwake() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Reference.Clear();
        Ref.level.Pause();
    }

    void OnStart() {
        Ref.music.PlayGame();
    }
	/// <summary>
	/// On Escape, the main screen pauses during play and otherwise goes to the menu. On a
	/// sub-screen it leaves only when the win or fail screen is the one sub-screen shown. First
	/// throws if no WinSubScreen or FailSubScreen is registered.
	/// </summary>
	void OnUpdate () {
        GameScreen gameScreen = Reference.Get<GameScreen>();
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (!gameScreen.isSubScreen()) {
                if (gameScreen.GetState() == "PlayState") {
                    gameScreen.Pause();
                } else {
                    Reference.Get<GameScreen>().ShowLoading();
                    LoadMenu();
                }
            } else {
                UISubScreen[] arrSubScreen = Reference.Gets<UISubScreen>();
                UISubScreen win = arrSubScreen.First(p => (p is WinSubScreen));
                UISubScreen fail = arrSubScreen.First(p => (p is FailSubScreen));
                if (fail.isShow || win.isShow) {
                    // For example, win shown together with another sub-screen gives 2, so Escape
                    // is ignored.
                    int countShow = arrSubScreen.Sum(p => p.isShow ? 1 : 0);
                    if (countShow <= 1) {
                        Reference.Get<GameScreen>().ShowLoading();
                        LoadMenu();
                    }
                }
            }
        }
    }
    #endregion

    #region local method
    /// <summary>
    /// Below 24 fps it returns an empty list and skips the effect; otherwise it samples the sprite
    /// in 8-unit blocks and builds boxes from the pixel8 prefab.
    /// </summary>
    public static List<tk2dSprite> DestroyPixel(tk2dBaseSprite sprite, int selectablePixel = 2) {
        if (Reference.Get<FpsCounter>().fps >= 24) {
            Color[,] pictures = Utils.SharpPixel(sprite, PIXEL_UNIT_SIZE);
            return Utils.CreateColorBox(Reference.Get<AppManager>().pixel8, sprite.GetBounds().size, 
                sprite.transform.position, sprite.transform.localRotation, pictures, PIXEL_UNIT_SIZE, selectablePixel);
        }
        return new List<tk2dSprite>();
    }

    #region level
    public int GetSpectorColorMax() {
        return spector.width;
    }

    /// <summary>
    /// Valid indices are 0 to GetSpectorColorMax() minus 1.
    /// </summary>
    public Color GetSpectorColor(int number) {
        return spector.GetPixel(number, 1);
    }

    public Color GetLevelColor(int level) {
        return GetSpectorColor(level);
    }
    #endregion
    #endregion
    
    #region static method
    /// <summary>
    /// Resets timeScale so a reload made during pause doesn't start frozen.
    /// </summary>
    public static void RestartScene() {
        Time.timeScale = 1;
        Application.LoadLevel(Application.loadedLevel);
    }

    public static void LoadMenu() {
        _isMenu = true;
        Time.timeScale = 1;

        Application.LoadLevel(SCENE_MENU);
    }

    /// <summary>
    /// With levelMax 20, level 19 gives 20 ≤ 20, true; level 20 gives false.
    /// </summary>
    public static bool isCanLoadNextGame() {
        return (LevelManager.staticCurrentLevel + 1) <= Labels.levelMax;
    }

    public static void TryLoadNextGame() {
        if ( isCanLoadNextGame() ) {
            LoadGame(LevelManager.staticCurrentLevel + 1);
        }
    }
    
    /// <summary>
    /// Sets the static current level before loading, so the new scene reads the chosen level.
    /// </summary>
    public static void LoadGame(int level) {
        _isMenu = false;
        Time.timeScale = 1;

        LevelManager.staticCurrentLevel = level;
        Application.LoadLevel(SCENE_GAME);
    }
    #endregion    
    
    #region event start
    /// <summary>
    /// Resumes through GameScreen when paused, otherwise starts the level directly.
    /// </summary>
    public void OnCompleteShowLevelScreen() {
        if (Reference.Get<GameScreen>().GetState() == "PauseState") {
            Reference.Get<GameScreen>().Play();
        } else {
            Ref.level.Play();
        }
    }
    #endregion

    #region Application Event

    /// <summary>
    /// Pauses when the app loses focus; resuming is left to the player.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            Reference.Get<GameScreen>().Pause();
        }
    }
    #endregion

    /// <summary>
    /// Releases any GUI lock an ad callback left behind.
    /// </summary>
    void OnLevelWasLoaded() {
        SetLockGui(false);
    }
    
    /// <summary>
    /// Locking deactivates the tk2dUIManager object; nothing happens when it is absent.
    /// </summary>
    public static void SetLockGui(bool isLock) {
        tk2dUIManager uiManager = Ref.uiManager;
        if(uiManager != null) {
            uiManager.gameObject.SetActive(!isLock);
        }
    }
    
    public static bool isFirstStart {
        get {return _isFirstStart;}
        set {_isFirstStart = value;}
    }

    public static bool isMenu {
        get {
            return _isMenu;
        }
    }

}
