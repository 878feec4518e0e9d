using System;
using System.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Static wrapper for sign-in, achievements and cloud saves; cloud writes wait until the first
/// remote load has finished.
/// </summary>
public class GameServices {

	// Achievement IDs generated at https://developers.google.com/games/services/console/enabling
	public const string achievementSecretNote = "ACHIEVEMENT_ID_SECRET_NOTE";	// Read the secret note
	public const string achievementAllNotes = "ACHIEVEMENT_ID_ALL_NOTES";	// Read all notes
	public const string achievementClumsy = "ACHIEVEMENT_ID_CLUMSY";	// Too clumsy
	public const string achievementMasterOfDestruction = "ACHIEVEMENT_ID_MASTER_OF_DESTRUCTION";	// Master of Destruction
	public const string achievementFirstSteps = "ACHIEVEMENT_ID_FIRST_STEPS";	// First Steps (Solved Sandbox)
	public const string achievementMasterExplorer = "ACHIEVEMENT_ID_MASTER_EXPLORER";	// Master Explorer (Unlocked all levels)
	public const string achievementJuniorExplorer = "ACHIEVEMENT_ID_JUNIOR_EXPLORER";	// Junior Explorer (Solved three levels)
	public const string achievementTourist = "ACHIEVEMENT_ID_TOURIST";	// Tourist (Completed one level)
	public const string achievementAnnoyingTourist = "ACHIEVEMENT_ID_ANNOYING_TOURIST";	// Annoying Tourist (Share a level)
	public const string achievementSecretLevel = "ACHIEVEMENT_ID_SECRET_LEVEL";	// Secret Level

	/// <summary>
	/// Stays false until the first remote load callback chain ends, so local data cannot overwrite
	/// a newer cloud save before it is read.
	/// </summary>
	private static bool canSave = false;
	private static bool inited = false;
	/// <summary>
	/// Pending cloud save; update sends it once canSave is true, and a newer assignment before that
	/// replaces the older one.
	/// </summary>
	public static byte[] dataToWriteToCloud = null;
	public static double dataToWriteToCloudPlayTime = 0;

	/// <summary>
	/// True means one remote load is still due for this run; it is cleared as soon as the load is
	/// requested.
	/// </summary>
	private static bool requestRemoteSaveSignal = true;
	
	public static void init(){
	
		// Guards against activating the platform twice.
		if (inited)
			return;
		inited = true;
		
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
			.Build();
		PlayGamesPlatform.InitializeInstance(config);
		// recommended for debugging:
		PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
		
		Debug.Log("Current state of GPGS usage: " + PlayerSave.current.useGameServices);
		// Only auto-signs-in when the player has not opted out; a failed sign-in stores the
		// opt-out.
		if(PlayerSave.current.useGameServices == GameServicesState.DontCare || PlayerSave.current.useGameServices == GameServicesState.UseGameServices) {
			Debug.Log ("Trying to autologin to GPGS.");
			LoginGooglePlay();
		}
	}
	
	public static void LoginGooglePlay(){
		// The callback stores the outcome and flushes it, so the choice survives restarts.
		Social.localUser.Authenticate( delegate (bool success) {
			if (success)
			{
				Debug.Log("Login successful!");
				PlayerSave.current.useGameServices = GameServicesState.UseGameServices;	
			}
			else
			{
				Debug.LogWarning("Failed to sign in with Google Play Games.");
				PlayerSave.current.useGameServices = GameServicesState.DontUseGameServices;	
			}
			
			PlayerSave.flush();
		} );
	}
	
	public static void Logout(){
		PlayGamesPlatform.Instance.SignOut();
		Debug.LogWarning("Logged out of GPG");
		PlayerSave.current.useGameServices = GameServicesState.DontUseGameServices;
		PlayerSave.flush();
	}
		
	/// <summary>
	/// Call every frame; it does the remote load and any pending save only while signed in.
	/// </summary>
	public static void update(){
	
		if (PlayerSave.current.useGameServices == GameServicesState.UseGameServices) {
		
			// Sanity check that "GPG is enabled" means "authenticated".
			// In this way we cannot enter an invalid mode that requires a re-login...
			// unless they logout from another app, in which case this ensures we at least disable it :( ...
			// no handling for this or handling for if login is initially chosen but fruitless e.g. no internet.
			if (!Social.localUser.authenticated){
				Debug.LogWarning ("the logout has been triggered from another part of te code.");
				PlayerSave.current.useGameServices = GameServicesState.DontUseGameServices; // implies "Unauthenticated" state
				PlayerSave.flush ();
			} else {
				// Authenticated...
				if(requestRemoteSaveSignal) {
					requestRemoteSaveSignal = false;
					PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution("Faraway.save", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpenedLoad);			
				}
				
				// canSave is cleared before opening, so only one save is in flight and later data
				// waits for the callbacks.
				if(canSave && dataToWriteToCloud != null) {
					canSave = false; // causes data to queue up until open callback has run...
					PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution("Faraway.save", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpenedSave);
				}			
			}

		}
	}

	public static void resetAllAchievements() {
	}
	
	public static void saveAchievement(string achievementId) {
		Debug.Log("Reporting achievement: " + achievementId);
		if(PlayerSave.current.useGameServices == GameServicesState.UseGameServices) { // not "Authenticated"
			Debug.Log("Reporting achievement: " + achievementId);
			Social.ReportProgress(achievementId, 100, null);
		}
	}
	
	public static void showAchievementsUi() {
		Debug.Log(PlayerSave.current.useGameServices);
		Social.ShowAchievementsUI();
	}
	
	
	private static void OnSavedGameOpenedLoad(SavedGameRequestStatus status, ISavedGameMetadata game) {
		if (status == SavedGameRequestStatus.Success) {
			// The cloud copy is only read when its recorded play time is higher than the local
			// one.
			if(game.TotalTimePlayed.TotalSeconds > PlayerSave.current.playTime) {
				Debug.Log("GameServices.OnSavedGameOpenedLoad attempting to read binary data");
				PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, OnSavedGameDataRead);
			} else {
				Debug.Log("GameServices.OnSavedGameOpenedLoad rejecting server save, local is newer");
				canSave = true;
			}
		}
		else {
			Debug.Log("GameServices.OnSavedGameOpenedLoad Failed: " + status);
			canSave = true;
		}
	}

	private static void OnSavedGameDataRead (SavedGameRequestStatus status, byte[] data) {
		if (status == SavedGameRequestStatus.Success) {
			Debug.Log ("GameServices.OnSavedGameDataRead loading and using cloud save.");
			
			// Resolve to either client or remote? we will just always use remote.
			using (MemoryStream stream = new MemoryStream(data))
			using (BinaryReader reader = new BinaryReader(stream)) {
				// Cloud data replaces the local save outright; nothing is merged.
				PlayerSave.readSave(reader);
			}
			
			canSave = true;
		}
		else {
			Debug.Log ("GameServices.OnSavedGameDataRead Failed: " + status);
			canSave = true;
		}
	}

	private static void OnSavedGameOpenedSave(SavedGameRequestStatus status, ISavedGameMetadata game) {
		if (status == SavedGameRequestStatus.Success) {
			Debug.Log("GameServices.OnSavedGameOpenedSave attempting to write binary data");
			
			SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
			// Play time is recorded so the longest-playtime conflict rule and the load comparison
			// can choose this save.
			builder = builder.WithUpdatedPlayedTime(TimeSpan.FromSeconds(dataToWriteToCloudPlayTime))
				.WithUpdatedDescription("Saved game at " + DateTime.Now);
			
			SavedGameMetadataUpdate updatedMetadata = builder.Build();
			PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game, updatedMetadata, dataToWriteToCloud, OnSavedGameWritten);

		} else {
			Debug.Log ("GameServices.OnSavedGameOpenedSave Failed: " + status);
			canSave = true;
		}
		// Cleared on success and failure alike, so data from a failed open is dropped rather than
		// retried.
		dataToWriteToCloud = null;
	}
	
	private static void OnSavedGameWritten (SavedGameRequestStatus status, ISavedGameMetadata game) {
		if (status == SavedGameRequestStatus.Success) {
			Debug.Log ("GameServices.OnSavedGameWritten Success!");
			 canSave = true;
		}
		else {
			Debug.Log ("GameServices.OnSavedGameWritten Failed: " + status);
			canSave = true;
		}
	}
}
