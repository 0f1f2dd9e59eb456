using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : Singleton<AdManager> {

	public string videoPlacementId = "rewardedVideo";

	void Awake () {
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Shows a rewarded video; once it has been watched to the end, target gets method.
	/// </summary>
	public void ShowVideoAd (GameObject target, string method) {
		if (!Advertisement.IsReady (videoPlacementId))
			return;
		ShowOptions options = new ShowOptions ();
		options.resultCallback = (ShowResult result) => {
			if (result == ShowResult.Finished && target != null)
				target.SendMessage (method);
		};
		Advertisement.Show (videoPlacementId, options);
	}

	public void ShowInterstitialAd () {
		if (Advertisement.IsReady ())
			Advertisement.Show ();
	}
}
