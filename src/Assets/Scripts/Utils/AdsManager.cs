/*
 * Chooses between Unity Ads and a Google interstitial for rewarded and after-game ads, using modes
 * read from remote config with a default of 1. A lazily created singleton holds the success
 * callback of the last rewarded request. The Unity Ads result callback runs it only when the video
 * finished.
 */
using System;
using Core;
using UnityEngine;
using ShowResult = UnityEngine.Advertisements.ShowResult;

namespace Utils
{
	public class AdsManager
	{
		static AdsManager s_adsManager;
		/// <summary>
		/// Replaced on every ShowRewardedVideo call, so only the most recent caller is rewarded.
		/// </summary>
		Action m_onSuccess;

		public static AdsManager Instance
		{
			get
			{
				if(s_adsManager == null)
					s_adsManager = new AdsManager();

				return s_adsManager;
			}
		}

		public void Init()
		{
			UM_AdManager.Init();
			UM_AdManager.LoadInterstitialAd();
		}

		public bool IsHaveRewarded()
		{
			bool bUnity = UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo");
			// bGoogle stays false here, so modes 1 and 2 return the Unity readiness and mode 3
			// returns false.
			bool bGoogle = false;

			int iRewardedMode = TrueApi.Core.Instance.GetCfgInt("ads.rewarded.mode", 1);
			if(iRewardedMode == 0) //Только Unity
			{
				return bUnity;
			}
			else if(iRewardedMode == 1) //Google - Unity
			{
				return (bGoogle || bUnity);
			}
			else if(iRewardedMode == 2) //Unity - Google
			{
				return (bGoogle || bUnity);
			}
			else if(iRewardedMode == 3) //Только Google
			{
				return bGoogle;
			}

			return false;
		}

		public void ShowRewardedVideo(Action onSuccess)
		{
			bool bUnity = UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo");

			m_onSuccess = onSuccess;

			var options = new UnityEngine.Advertisements.ShowOptions();
			options.resultCallback = UnityAds_CompleteRewardedVideo;

			int iRewardedMode = TrueApi.Core.Instance.GetCfgInt("ads.rewarded.mode", 1);
			// Mode 0 shows without checking readiness; modes 1 and 2 need a ready Unity video, and
			// any other mode shows nothing, so the callback is never run.
			if(iRewardedMode == 0) //Только Unity
			{
				UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
			}
			if(iRewardedMode == 1 && bUnity) //Google - Unity
			{
				UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
			}
			if(iRewardedMode == 2 && bUnity) //Unity - Google
			{
				UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
			}
		}

		public void Show()
		{
			// VIP users never see after-game ads.
			if (IAP.IsVipUser())
			{
				return;
			}

			bool bGoogle = GoogleMobileAd.IsInterstitialReady;
			bool bUnity = UnityEngine.Advertisements.Advertisement.IsReady("video");

			int iAfterGameMode = TrueApi.Core.Instance.GetCfgInt("ads.after.game.mode", 1);
			if(iAfterGameMode == 0) //Google - Unity
			{
				if(bGoogle)
				{
					UM_AdManager.ShowInterstitialAd();
				}
				else
				{
					if(bUnity)
					{
						UnityEngine.Advertisements.Advertisement.Show("video");
					}
				}
			}
			if(iAfterGameMode == 1) //Unity - Google
			{
				if(bUnity)
				{
					UnityEngine.Advertisements.Advertisement.Show("video");
				}
				else
				{
					if(bGoogle)
					{
						UM_AdManager.ShowInterstitialAd();
					}
				}
			}
			// Any mode other than 0, 1 or 2 shows nothing.
			if(iAfterGameMode == 2 && bGoogle) //Только Google
			{
				UM_AdManager.ShowInterstitialAd();
			}
		}

		void UnityAds_CompleteRewardedVideo(ShowResult result)
		{
			switch(result)
			{
				// Skipped or failed videos never invoke the success callback.
				case ShowResult.Finished:
					m_onSuccess();
					Debug.Log("The ad was successfully shown.");
					break;
				case ShowResult.Skipped:
					Debug.Log("The ad was skipped before reaching the end.");
					break;
				case ShowResult.Failed:
					Debug.LogError("The ad failed to be shown.");
					break;
			}
		}
	}
}
