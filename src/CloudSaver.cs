/*
 * Backs up and restores the game's PlayerPrefs progress through Google Play Games saved games,
 * using one fixed snapshot name. SaveGame and LoadGame set a busy flag and show a progress notice.
 * They then run their worker at once, or store it in mCallAfterSignIn and start sign-in, whose
 * callback runs it. Both workers open the snapshot with automatic conflict resolution: saving
 * commits all prefs as UTF-8 JSON, while loading reads the bytes back into prefs and restarts the
 * game. The callbacks that end a request clear the busy flags and hide the notice or show an
 * error.
 */
using CyroNor.Utils;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class CloudSaver : MonoBehaviour
{
    /// <summary>
    /// SaveGame and LoadGame each set only their own flag, and the sign-in failure handler reads
    /// them to pick the save or load error text.
    /// </summary>
    bool mSaving = false;
    bool mLoading = false;
    /// <summary>
    /// Saving and loading both open this name, so they work on the same cloud slot.
    /// </summary>
    const string FILENAME = "CloudSaveData";
    /// <summary>
    /// The public entry points return at once while this is true, so a second request cannot
    /// overlap a running one. Assigning true does nothing; only false clears both flags.
    /// </summary>
    private bool Processing
    {
        get
        {
            return mLoading || mSaving;
        }
        set
        {
            if (value == false)
                mLoading = mSaving = false;
        }
    }
    
    void Start()
    {
        InitPlayServices();
        singleton = this;
    }

    void InitPlayServices()
    {
        // EnableSavedGames turns on the saved-game API that ReadSaveGame and WriteSaveGame call.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Set only by a successful sign-in callback and never cleared in this class; every cloud call
    /// is gated on it.
    /// </summary>
    bool userSignedIn = false;

    public void SignInUser()
    {
        if (!userSignedIn)
        {
            PlayGamesPlatform.Instance.Authenticate(CallbackSignInUser);
        }
    }

    void CallbackSignInUser(bool success)
    {
        if (success)
        {
            userSignedIn = true;
            // Runs the save or load queued before sign-in, if any, so a request made while
            // signed out continues once sign-in succeeds.
            if (mCallAfterSignIn != null)
                mCallAfterSignIn();
        }
        else
        {
            if (mSaving)
                CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_TEXT"), CommonNotify.IconType.Negative);
            else if (mLoading)
                CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_TEXT"), CommonNotify.IconType.Negative);

            Processing = false;
        }
        // Cleared on both outcomes, so a queued worker cannot run again on a later sign-in.
        mCallAfterSignIn = null;
    }

    /// <summary>
    /// Reads from the local cache or the network. When the cloud holds conflicting versions, the
    /// one with the longest playtime is kept, so the callback sees one resolved snapshot. Does
    /// nothing while signed out.
    /// </summary>
    private void ReadSaveGame(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
        if (userSignedIn)
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, callback);
    }

    /// <summary>
    /// Handle of the most recently opened snapshot, which is later passed to the commit.
    /// </summary>
    ISavedGameMetadata currentGame;

    private void WriteSaveGame(ISavedGameMetadata game, byte[] savedData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
        if (userSignedIn)
        {
            // Each commit adds one minute to the stored playtime, so 12 minutes becomes 13. The
            // newest save therefore tends to win the longest-playtime rule used when opening.
            SavedGameMetadataUpdate updatedMetadata = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(TimeSpan.FromMinutes(game.TotalTimePlayed.TotalMinutes + 1))
                .WithUpdatedDescription("Saved at: " + DateTime.Now)
                .Build();

            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game, updatedMetadata, savedData, callback);
        }
    }

    public void SaveGame()
    {
        if (Processing)
        {
            return;
        }

        mSaving = true;

        // Shown before any sign-in, so the user sees progress while authentication runs.
        CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_SAVING_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_SAVING_TEXT"), CommonNotify.IconType.Process);

        if (userSignedIn)
            DoSaveGame();
        else
        {
            // Queued so the save resumes from CallbackSignInUser once sign-in succeeds.
            mCallAfterSignIn = DoSaveGame;
            SignInUser();
        }
    }

    void DoSaveGame()
    {
        if (userSignedIn)
        {
            // Ends the save request: flags are cleared first, then the notice is hidden on success
            // or replaced by the save error.
            Action<SavedGameRequestStatus, ISavedGameMetadata> writeCallback = (status, game) =>
            {
                Debug.Log("writeCallback: " + ((status == SavedGameRequestStatus.Success) ? "success" : "fail"));
                Processing = false;
                if (status == SavedGameRequestStatus.Success)
                {
                    CommonNotify.Hide();
                } else
                    CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_TEXT"), CommonNotify.IconType.Negative);
            };

            Action<SavedGameRequestStatus, byte[]> readBinaryCallback = (status, data) =>
            {

            };

            // A commit needs an opened snapshot, so the write happens only inside this callback
            // after a successful open.
            Action<SavedGameRequestStatus, ISavedGameMetadata> readCallback = (status, game) =>
            {
                Debug.Log("readCallback");
                if (status == SavedGameRequestStatus.Success)
                {
                    Debug.Log("status = success");
                    currentGame = game;
                    PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, readBinaryCallback);

                    // The whole current prefs set is serialized as JSON and encoded as UTF-8, the
                    // same encoding the load path decodes.
                    var savedData = System.Text.Encoding.UTF8.GetBytes(PlayerPrefsParams.SerializeAllToJSON());

                    WriteSaveGame(currentGame, savedData, writeCallback);
                } else
                {
                    // A failed open ends the request here, because no write callback will follow.
                    Processing = false;
                    CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_SAVE_ERROR_TEXT"), CommonNotify.IconType.Negative);
                }
            };

            ReadSaveGame(FILENAME, readCallback);
        }
    }

    public void LoadGame()
    {
        if (Processing)
        {
            return;
        }

        mLoading = true;

        CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_LOADING_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_LOADING_TEXT"), CommonNotify.IconType.Process);

        if (userSignedIn)
            DoLoadGame();
        else
        {
            // Queued so the load resumes from CallbackSignInUser once sign-in succeeds.
            mCallAfterSignIn = DoLoadGame;
            SignInUser();
        }
    }

    void DoLoadGame()
    {
        if (userSignedIn)
        {
            Action<SavedGameRequestStatus, byte[]> readBinaryCallback = (status, data) =>
            {
                Debug.Log("DoLoadGame - readBinaryCallback: " + ((status == SavedGameRequestStatus.Success) ? "success" : "fail"));
                // Flags are cleared before parsing, so a parse failure still leaves the saver
                // ready for another request.
                Processing = false;
                if (status == SavedGameRequestStatus.Success)
                {
                    try
                    {
                        // Deserializing replaces the local values before the exit-time check and
                        // the reloaded scene, which both read the restored prefs.
                        PlayerPrefsParams.DeserializeFromJSON(System.Text.Encoding.UTF8.GetString(data));

                        // сохраняем текущую дату/время выхода для расчета IdleGame
                        if (!PlayerPrefs.HasKey("com.cyronor.tapodyssey.ExitTime"))
                        {
                            // The current time is stored only when the restored prefs carry no
                            // exit time.
                            MITGameController.instance.SaveExitTime();
                        }

                        // The restart makes the running game pick up the restored values.
                        Restart.RestartGame();
                        CommonNotify.Hide();
                    }
                    catch (Exception error)
                    {
                        // Catches malformed or incompatible JSON, so the player gets the load
                        // error instead of an unhandled exception.
                        Debug.LogError("Failed to read binary data: " + error);
                        CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_TEXT"), CommonNotify.IconType.Negative);
                    }
                }
                else
                    CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_TEXT"), CommonNotify.IconType.Negative);
            };

            // The snapshot is opened first because ReadBinaryData needs its metadata handle, and
            // its result goes on to readBinaryCallback.
            Action<SavedGameRequestStatus, ISavedGameMetadata> readCallback = (status, game) =>
            {
                Debug.Log("DoLoadGame - readCallback: " + ((status == SavedGameRequestStatus.Success) ? "success" : "fail"));
                if (status == SavedGameRequestStatus.Success)
                {
                    currentGame = game;
                    PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, readBinaryCallback);
                }
                else
                {
                    Processing = false;
                    CommonNotify.Show(LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_HEADER"), LocaleManager.GetString("OPTIONS_SAVER_LOAD_ERROR_TEXT"), CommonNotify.IconType.Negative);
                }
            };

            ReadSaveGame(FILENAME, readCallback);
        }
    }

    public static CloudSaver singleton;

    /// <summary>
    /// Worker to run after the next successful sign-in; CallbackSignInUser clears it on either
    /// outcome.
    /// </summary>
    Action mCallAfterSignIn;
}
