/*
 * Lazily created singleton that wraps two offerwall SDKs. On Android the constructor opens the
 * Tapjoy connection, and every construction subscribes to the Tapjoy and ADBrix close events, so
 * closing an offerwall or coupon view calls game_data_manager's Sync. Login passes the game's user
 * id to both SDKs. ShowOfferwall uses ADBrix when the device language resolves to Korean and
 * Tapjoy otherwise.
 */
using System;
using UnityEngine;

public class MobileMediation
{
	private static MobileMediation _instance;

	public MobileMediation()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			TapjoyPlugin.RequestTapjoyConnect("YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY");
		}

		// Each construction adds these handlers again, so an instance made outside Instance would
		// make each close call Sync once more.
		TapjoyPlugin.viewClosed += HandleViewClosedTapjoy; 
		ADBrixManager.onClosedOfferwall += HandleViewClosedADBrix;
		ADBrixManager.OnClosedCoupon += HandleViewClosedADBrix;
	}

	public static MobileMediation Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new MobileMediation();
				Debug.Log("adbrix_log create complete");
			}
			Debug.Log("adbrix_log already_created");

			if(Application.platform == RuntimePlatform.Android)
			{
				// This runs on every access, not just the first, so the thread that asks for the
				// instance is attached to the JVM before it uses the JNI calls.
				AndroidJNI.AttachCurrentThread();
			}
			return _instance;
		}
	}

	static SystemLanguage GetApplicationSystemLanguage()
	{
		AndroidJavaObject javaLocale = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject localeInstance = javaLocale.CallStatic<AndroidJavaObject>("getDefault");
		AndroidJavaObject loclaeEngInstance = javaLocale.GetStatic<AndroidJavaObject>("US");
		// Passing Locale.US makes the name English, e.g. "Korean", which matches a SystemLanguage
		// member; a name that doesn't parse falls back to English.
		string language = localeInstance.Call<string>("getDisplayLanguage", loclaeEngInstance);

		SystemLanguage languageType;
		try
		{
			languageType = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), language);
		}
		catch
		{
			languageType = SystemLanguage.English;
		}
		return languageType;
	}

	public void HandleViewClosedTapjoy(TapjoyViewType viewType) 
	{
		game_data_manager.instance.Sync();
	}

	public void HandleViewClosedADBrix()
	{
		game_data_manager.instance.Sync(); 
	}

	public void Login()
	{
		string user_id = game_data_manager.instance.user_id;
		TapjoyPlugin.SetUserID(user_id);
		ADBrixManager.Instance.SetUserId(user_id);
	}

	public void ShowOfferwall()
	{
		if(GetApplicationSystemLanguage().Equals(SystemLanguage.Korean))
		{
			ADBrixManager.Instance.ShowOfferall();
		}
		else
		{
			TapjoyPlugin.ShowOffers();
		}
	}

	public void ShowCouponDialog()
	{
		ADBrixManager.Instance.ShowCouponDialog();
	}
}
