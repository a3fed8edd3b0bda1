/*
 * Provides one shared ad-manager component, created on demand on its own GameObject that survives
 * scene loads. Callers get it through getInstance, call init to register the reward callback, then
 * ask about or request interstitial, reward video or banner ads.
 */
using System;
using UnityEngine;
using library.game;
using library.data;
using library.sys;

public class AdProviderManager : MonoBehaviour 
{
	public enum AdType
	{
		Interstitial,
		RewardVideo,
		Banner
	}
	
	private static AdProviderManager instance = null;
	public delegate void RewardAdShownCallbackFctn(bool success, string message, object payload=null);
	
	protected static string _rewardType;
	protected static RewardAdShownCallbackFctn rewardAdCompleteCallback;
	
	public AdProviderManager () {}
		
	/// <summary>
	/// Creates the GameObject and component on the first call only; every later call returns the
	/// same component.
	/// </summary>
	public static AdProviderManager getInstance()
	{
		if (instance == null)
		{
			GameObject adBinGO = new GameObject("AdManager");
			instance = adBinGO.AddComponent<AdProviderManager>();
			    
			DontDestroyOnLoad(instance);
		}
		
		return instance; 	
	}
	
	public void init(String publisherId, RewardAdShownCallbackFctn callback)
	{ 		
		rewardAdCompleteCallback = callback;
	}
	
	public void Awake() 
	{
	}

	public void Update() 
	{
	}

	public void showAd(AdType adType, String rewardType=null)	
	{
	}
	
	public bool isAdAvailable(AdType adType)
	{
		return false;
	}
	
	public void ShowTestSuite()
	{		
	}
}
