// Stand-in for Google Play Games (sign-in and leaderboards): sign-in succeeds; boards keep reported scores.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesLocalUser : ILocalUser {
		public bool authenticated { get; private set; }

		/// <summary>
		/// Sign-in always succeeds at once here, whereas Google Play Games can call back false when
		/// sign-in fails or is cancelled.
		/// </summary>
		public void Authenticate (Action<bool> callback) {
			authenticated = true;
			if (callback != null) callback(true);
		}
	}

	public class PlayGamesPlatform : ISocialPlatform {
		// Board id -> every reported score, kept like a server for the whole process.
		static readonly Dictionary<string, List<long>> boards = new Dictionary<string, List<long>>();

		static PlayGamesPlatform () {
			Engine.OnReset += () => boards.Clear();
		}

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		string defaultBoardId;

		public static PlayGamesPlatform Activate () {
			PlayGamesPlatform platform = new PlayGamesPlatform();
			Social.Active = platform;
			return platform;
		}

		public ILocalUser localUser { get { return user; } }

		public void SetDefaultLeaderboardForUI (string leaderboardId) {
			defaultBoardId = leaderboardId;
		}

		public void ReportScore (long score, string board, Action<bool> callback) {
			bool ok = user.authenticated;
			if (ok) {
				List<long> scores;
				if (!boards.TryGetValue(board, out scores)) boards[board] = scores = new List<long>();
				scores.Add(score);
			}
			if (callback != null) callback(ok);
		}

		/// <summary>
		/// This stub prints the default board's scores, highest first, to the console instead of
		/// opening the Play Games leaderboard screen.
		/// </summary>
		public void ShowLeaderboardUI () {
			List<long> kept;
			List<long> scores = defaultBoardId != null && boards.TryGetValue(defaultBoardId, out kept) ? new List<long>(kept) : new List<long>();
			scores.Sort((a, b) => b.CompareTo(a));
			Console.WriteLine("[leaderboard] " + defaultBoardId + ": " + string.Join(", ", scores));
		}
	}
}
