/*
 * Links the game to a Google Play Games leaderboard. Start activates the platform and signs in,
 * and a successful sign-in resubmits any score held in UserManager. ReportScore clears that held
 * score when a submit succeeds and stores the score when one fails. A score that could not be sent
 * therefore goes out again at the next successful sign-in.
 */
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

public class GameCenterManager : Singleton<GameCenterManager> {

	public string leaderboardId;

	void Start () {	
		// Activate makes Play Games the Social.Active platform, so it has to run before the cast
		// on the next line.
		PlayGamesPlatform.Activate ();
		((PlayGamesPlatform)Social.Active).SetDefaultLeaderboardForUI(leaderboardId);
		Debug.Log("GooglePlayGames Start Authentication");
		Social.localUser.Authenticate((bool success) => {
			if(success) {
				long keeper = Singleton<UserManager>.Instance.GetHighScoreKeeper();
				if(keeper > 0) {
					ReportScore(keeper);
				}
				Debug.Log("GooglePlayGames Authentication successful");
			}
			else {
				Debug.Log("GooglePlayGames Authentication failed");
			}
		});
	}

	public void ReportScore(long score) { 
		Social.ReportScore(score, leaderboardId, (bool success) => { 
			if(success) {
				long keeper = Singleton<UserManager>.Instance.GetHighScoreKeeper();
				if(keeper > 0) {
					Singleton<UserManager>.Instance.SetHighScoreKeeper(0);
				}
				Debug.Log("Report Score successful");
			}
			else {
				Singleton<UserManager>.Instance.SetHighScoreKeeper(score);
				Debug.Log("Report Score failed");
			}
		});
	}

	public void ShowLeaderboard() {
		Social.ShowLeaderboardUI();
	}

}
