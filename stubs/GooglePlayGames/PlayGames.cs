// Stand-in for the games services plugin (GooglePlayGames): sign-in as the local player, saved games kept as files in persistentDataPath.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform sInstance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { return sInstance ?? (sInstance = new PlayGamesPlatform()); } }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) { sInstance = new PlayGamesPlatform { mConfig = configuration }; }

		public static PlayGamesPlatform Activate() { return Instance; }

		PlayGamesClientConfiguration mConfig;
		internal bool mSignedIn;
		readonly SavedGameClient mSavedGame;

		PlayGamesPlatform() { mSavedGame = new SavedGameClient(this); }

		/// <summary>Signs in as the local player on the next frame.</summary>
		public void Authenticate(Action<bool> callback)
		{
			Debug.Log("[PlayGames] Authenticate");
			Engine.NextFrame(() => { mSignedIn = true; if (callback != null) callback(true); });
		}

		/// <summary>Only when the configuration enabled saved games, as with the service.</summary>
		public ISavedGameClient SavedGame { get { return mConfig != null && mConfig.mSavedGames ? mSavedGame : null; } }
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum DataSource { ReadCacheOrNetwork }

	public class PlayGamesClientConfiguration
	{
		internal bool mSavedGames;

		public class Builder
		{
			readonly PlayGamesClientConfiguration mConfig = new PlayGamesClientConfiguration();

			public Builder EnableSavedGames() { mConfig.mSavedGames = true; return this; }

			public PlayGamesClientConfiguration Build() { return mConfig; }
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success, InternalError, AuthenticationError, BadInputError }

	public enum ConflictResolutionStrategy { UseLongestPlaytime }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		TimeSpan TotalTimePlayed { get; }
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	public struct SavedGameMetadataUpdate
	{
		TimeSpan? mPlayedTime;
		string mDescription;

		public class Builder
		{
			SavedGameMetadataUpdate mUpdate;

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime) { mUpdate.mPlayedTime = newPlayedTime; return this; }

			public Builder WithUpdatedDescription(string description) { mUpdate.mDescription = description; return this; }

			public SavedGameMetadataUpdate Build() { return mUpdate; }
		}

		internal void ApplyTo(JObject meta)
		{
			if (mPlayedTime.HasValue) meta["playedSeconds"] = mPlayedTime.Value.TotalSeconds;
			if (mDescription != null) meta["description"] = mDescription;
		}
	}

	/// <summary>Each saved game is SavedGames/NAME.bin with its metadata in NAME.json, under persistentDataPath.</summary>
	class SavedGameClient : ISavedGameClient
	{
		class Metadata : ISavedGameMetadata
		{
			public string Filename { get; set; }
			public TimeSpan TotalTimePlayed { get; set; }
		}

		readonly GooglePlayGames.PlayGamesPlatform mPlatform;

		internal SavedGameClient(GooglePlayGames.PlayGamesPlatform platform) { mPlatform = platform; }

		static string PathOf(string filename, string extension)
		{
			string dir = Path.Combine(Application.persistentDataPath, "SavedGames");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, filename + extension);
		}

		static Metadata Load(string filename)
		{
			string path = PathOf(filename, ".json");
			JObject meta = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
			return new Metadata { Filename = filename, TotalTimePlayed = TimeSpan.FromSeconds((double?)meta["playedSeconds"] ?? 0) };
		}

		/// <summary>Answers on the next frame; without sign-in or with a bad name the status says so.</summary>
		void Answer<T>(ISavedGameMetadata metadata, string filename, Action<SavedGameRequestStatus, T> callback, Func<T> work)
		{
			Engine.NextFrame(() =>
			{
				SavedGameRequestStatus status = SavedGameRequestStatus.Success;
				T result = default(T);
				if (!mPlatform.mSignedIn) status = SavedGameRequestStatus.AuthenticationError;
				else if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || (metadata != null && !(metadata is Metadata))) status = SavedGameRequestStatus.BadInputError;
				else
				{
					try { result = work(); }
					catch (IOException e) { Debug.LogWarning("[PlayGames] " + e.Message); status = SavedGameRequestStatus.InternalError; }
				}
				if (callback != null) callback(status, result);
			});
		}

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Debug.Log("[PlayGames] Open " + filename);
			Answer<ISavedGameMetadata>(null, filename, callback, () => Load(filename));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			Debug.Log("[PlayGames] ReadBinaryData " + (metadata == null ? "null" : metadata.Filename));
			Answer(metadata, metadata == null ? null : metadata.Filename, completedCallback, () =>
			{
				string path = PathOf(metadata.Filename, ".bin");
				return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
			});
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Debug.Log("[PlayGames] CommitUpdate " + (metadata == null ? "null" : metadata.Filename) + ", " + (updatedBinaryData == null ? 0 : updatedBinaryData.Length) + " bytes");
			Answer<ISavedGameMetadata>(metadata, metadata == null ? null : metadata.Filename, callback, () =>
			{
				string path = PathOf(metadata.Filename, ".json");
				JObject meta = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
				updateForMetadata.ApplyTo(meta);
				File.WriteAllBytes(PathOf(metadata.Filename, ".bin"), updatedBinaryData ?? new byte[0]);
				File.WriteAllText(path, meta.ToString());
				return Load(metadata.Filename);
			});
		}
	}
}
