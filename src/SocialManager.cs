using System;
using GooglePlayGames.BasicApi;
using System.Linq;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Reports to Google Play Games only what went up since the last successful report, remembered in
/// prefs, and defers opening a UI until sign-in succeeds.
/// </summary>
public class SocialManager : MonoBehaviour
{
	private bool _isError; // true - проблемы с работой в социалке
    private bool _isOnAuthentication_ShowLeaderboardUI;
    private bool _isOnAuthentication_ShowAchievementsUI;
    private AchievementsManager.AchievementType [] _enumAchievements;

	void Awake ()
	{
        try
        {
            if (Labels.IsGooglePlayServices())
            {
                PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
                PlayGamesPlatform.Activate();
            }
        }
        catch (Exception)
        {
            // Once activation fails every reporting and UI method is disabled for the life of this
            // object.
            _isError = true;
        }

        _enumAchievements = Enum.GetValues(typeof(AchievementsManager.AchievementType)).Cast<AchievementsManager.AchievementType>().ToArray();
	}

	public void Authenticate ()
	{
        // Ignores _isError, so sign-in can still be attempted after a failed activation.
        if (Labels.IsGooglePlayServices() && isAuthenticate == false)
        {
            try
            {
                // авторизироваться
                Social.localUser.Authenticate(_OnProcessAuthentication);

            }
            catch (Exception)
            {
               _isError = true;
            }
        }
	}

    private void _OnProcessAuthentication(bool success)
    {
       if (success)
        {
            if (_isOnAuthentication_ShowLeaderboardUI)
            {
                // отправить total score
                ReportTotalScore();

                // Отправить ачивки
                ReportAchiement();

                Social.ShowLeaderboardUI();
            }
            else if (_isOnAuthentication_ShowAchievementsUI)
            {
                // отправить total score
                ReportTotalScore();

                // Отправить ачивки
                ReportAchiement();

                Social.ShowAchievementsUI();
            }
        }

        // Pending UI requests are cleared on failure too, so a failed sign-in never opens a UI
        // later.
        _isOnAuthentication_ShowLeaderboardUI = false;
        _isOnAuthentication_ShowAchievementsUI = false;
    }

	public void ShowLeaderboardUI()
	{
        if (Labels.IsGooglePlayServices() && _isError == false)
        {
            if (isAuthenticate)
            {
                // отправить total score
                ReportTotalScore();

                // Отправить ачивки
                ReportAchiement();

                Social.ShowLeaderboardUI();
            }
            else
            {
                Authenticate();
                // Flag is set after the call; if the platform invoked the callback synchronously,
                // the request would be lost.
                _isOnAuthentication_ShowLeaderboardUI = true;
            }
        }
 	}

	public void ShowAchievementsUI()
	{
        if (Labels.IsGooglePlayServices() && _isError == false)
        {
            // обновить хранилише состояния ачивок для того чтобы был эффект анимации при запуске покупок
            foreach (var it in _enumAchievements)
            {
                // Runs before the authentication check, so the per-achievement calls reach Social
                // even when not signed in.
                ReportAchiement(it);
            }

            if (isAuthenticate)
            {
                // отправить total score
                ReportTotalScore();

                // Отправить ачивки
                ReportAchiement();

                Social.ShowAchievementsUI();
            }
            else
            {
                Authenticate();

                _isOnAuthentication_ShowAchievementsUI = true;
            }
        }
	}

	// отправить total score
	public void ReportTotalScore()
	{
        // Skips the send unless the stored total exceeds the last accepted value; a lower or equal
        // total is never sent.
        if (Labels.IsGooglePlayServices() && _isError == false &&
            isAuthenticate &&
            _report_totalScore < Ref.storage.totalScore)
        {
            Debug.Log ("[REPORT SCORE] " + Ref.storage.totalScore);

            Social.ReportScore(Ref.storage.totalScore, Labels.LEADERBOARD_DEFAULT, _Callback_ReportScore);
        }
	}

	// Отправить ачивки
	public void ReportAchiement()
	{
        if (Labels.IsGooglePlayServices() && _isError == false)
        {
            if (isAuthenticate)
            {
                foreach (var it in _enumAchievements)
                {
                    ReportAchiement(it);
                }
            }
        }
    }

	// Отправить ачивки
    public void ReportAchiement(AchievementsManager.AchievementType achievement)
	{
        if (Labels.IsGooglePlayServices() && _isError == false)
        {
            var progress = Ref.achi.StateCompleteAchievement(achievement);
            var progressOld = _Report_GetAchievement(achievement);

            // Sends only on an increase, and always the whole progress; e.g. saved 0.3 and current
            // 0.5 reports 0.5, while a completed achievement reports 1.
            if (progress > 0 && progress > progressOld)
            {
                // Отправляем прогресс выполнения ачивки
                if (Ref.achi.IsCompleteAchievement(achievement))
                {
                    // Если завершили, отпровляем 100%
                    Social.ReportProgress(Labels.achievements.First (p => p.type == achievement).id, 1, success => _Callback_ReportAchievement(achievement, success));
                }
                else
                {
                    Social.ReportProgress(Labels.achievements.First(p => p.type == achievement).id, progress, success => _Callback_ReportAchievement(achievement, success));
                }
            }
        }
	}

    private void _Callback_ReportScore (bool success)
    {
       if (success)
        {
            _report_totalScore = Ref.storage.totalScore;
        }
    }

    private void _Callback_ReportAchievement(AchievementsManager.AchievementType achievement, bool success)
    {
        if (success)
        {
            // Only the achievement whose own report succeeded is saved, so a failed one is resent.
            // Сохраняем значения наигранного прогресса
            _Report_SetAchievement(achievement, Ref.achi.StateCompleteAchievement(achievement));
        }
    }

    #region VARIABLE

    // Запоминаем отправку для того чтобы не пытаться отправить такой же результат каждый раз
    // - Отправленный результат total score
    private int _report_totalScore
    {
        get
        {
            // Plain PlayerPrefs, unlike achievement progress, which uses ObscuredPrefs.
            return PlayerPrefs.GetInt ("Report_Score", 0);
        }

        set
        {
            PlayerPrefs.SetInt ("Report_Score", value);
        }
    }

    // Запоминаем отправку для того чтобы не пытаться отправить такой же результат каждый раз
    // - Отправленное состояние достижений
    private double _Report_GetAchievement(AchievementsManager.AchievementType achi)
    {
        return ObscuredPrefs.GetDouble("Report_Achiement" + achi, 0);
    }

    private void _Report_SetAchievement(AchievementsManager.AchievementType achi, double progress)
    {
        ObscuredPrefs.SetDouble("Report_Achiement" + achi, progress);
    }

    public bool isAuthenticate
    {
        get
        {
            return Social.localUser != null && Social.localUser.authenticated;
        }
    }

    #endregion
}
