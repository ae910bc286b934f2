/*
 * Holds the player's coins, score, experience and three bonus levels in one persistent object and
 * keeps them in step with an HTTP item server. The instance getter creates the object on first use
 * and starts Init. Init fetches the user record, parses it and then sets the flag that scenes poll
 * before reading anything. Purchases and AddCoin change Coin locally first; ModifyCoin then posts
 * a deposit or withdrawal, takes the server's balance and follows with SyncGameInfo, whose reply
 * runs through ParseData again. IsModifyCoinProcess puts these coin requests one after another,
 * and ranking figures are derived locally from Score.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;
using System.Collections.Generic;

public class game_data_manager : MonoBehaviour {

    /// <summary>
    /// Base address for every request; endpoint names are appended directly to it, so the value
    /// must end with a slash.
    /// </summary>
    static readonly string SERVER_ADDR = Environment.GetEnvironmentVariable("ITEM_SERVER") ?? "http://203.0.113.10/item_server/API/";
    /// <summary>
    /// Sent with the user info request and with syncs; deposit and withdrawal requests don't carry
    /// it.
    /// </summary>
    const int app_key = 0;

    bool isInit = false;
    private static game_data_manager _sInstance = null;

    public Dictionary<string, bool> achivements = new Dictionary<string, bool>() {
        {"score10000", false },
        {"score30000", false },
        {"score50000", false },
        {"score70000", false },
        {"score100000", false },
        {"score130000", false },
        {"score150000", false },
        {"score200000", false },
        {"score250000", false },
        {"score300000", false },
    };

    public int Score = 0;
    /// <summary>
    /// Recomputed from Exp by AddExp and SetExp; SyncGameInfo sends only Exp, never Level.
    /// </summary>
    private int Level = 1;
    private int Exp = 0;
    public int Coin = 0;
    public int LastCoin = 0;
    public int TimeBonusLevel = 0;
    public int ComboBonusLevel = 0;
    public int CoinBonusLevel = 0;
    public int UserNo = 0;
    /// <summary>
    /// Currency identifier sent with every Deposit and Withdrawal request.
    /// </summary>
    public int CurrencyNo = 45;
    public string user_id = string.Empty;
    /// <summary>
    /// True while a ModifyCoin request is in flight; the Buy methods refuse while it is set, and
    /// further ModifyCoin calls wait until it clears.
    /// </summary>
    public bool IsModifyCoinProcess = false;
    public game_data_manager() {
    }

    /// <summary>
    /// Whole seconds from a fixed start moment, set by RefreshUser; GetRanking multiplies it by the
    /// ranking fraction.
    /// </summary>
    private long totalUser = 0;

     public static game_data_manager instance
     {
         // Creates a new GameObject carrying this component on first access and starts loading
         // user data. Loading runs as a coroutine and finishes on a later frame, so callers must
         // still check IsInit before trusting the fields.
         get
         {
					 if (_sInstance == null)
					 {
              GameObject obj = new GameObject();
              _sInstance = obj.AddComponent<game_data_manager>();
              obj.name = "game_data_manager";
              _sInstance.InitProcess();
              Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
					 }
					 return _sInstance;
         }
     }
	 
	 public void Awake()
	 {
	 	// Keeps the single instance alive across scene loads, so the menu, game and shop scenes
	 	// share one set of data and its running coroutines.
	 	DontDestroyOnLoad(gameObject);
	 }
	
	public void InitProcess() {
	 	// isInit only turns true when Init completes, so this check does not stop a call made
	 	// while a load is still running.
	 	if (IsInit() == false) {
            StartCoroutine(Init(GetDeviceId()));
	 	}
	}

	public bool IsInit() {
		return isInit;
	}

    /// <summary>
    /// Price grows with the square of the next level: level 0 costs 5 coins, level 1 costs 20 and
    /// level 2 costs 45. The other two bonus prices use the same formula.
    /// </summary>
    public int GetTimeBonusCoin() {
        return (TimeBonusLevel + 1) * (TimeBonusLevel + 1) * 5;
    }

    public int GetComboBonusCoin() {
        return (ComboBonusLevel + 1) * (ComboBonusLevel + 1) * 5;
    }

    public int GetCoinBonusCoin() {
        return (CoinBonusLevel + 1) * (CoinBonusLevel + 1) * 5;
    }

    /// <summary>
    /// Checks affordability only; BuyCoinBonus also refuses while a coin request is in flight.
    /// </summary>
    public bool CanBuyCoinBonus() {
        if (Coin < GetCoinBonusCoin()) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Deducts the price and raises the level locally before the server hears of it. ModifyCoin
    /// then sends the withdrawal and overwrites Coin with the server balance when the reply has no
    /// error.
    /// </summary>
    public bool BuyCoinBonus() {
        if (IsModifyCoinProcess == true) {
            return false;
        }
        if (CanBuyCoinBonus() == false) {
            return false;
        }

        int price = GetCoinBonusCoin();
        Coin -= price;
        CoinBonusLevel += 1;
        ADBrixManager.Instance.Retention(string.Format("CoinLevelUp_{0}", CoinBonusLevel));
        StartCoroutine(ModifyCoin(-1 * price));
        return true;
    }

    public bool CanBuyTimeBonus() {
        if (Coin < GetTimeBonusCoin()) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Same flow as BuyCoinBonus, for the time bonus; BuyComboBonus below follows it too.
    /// </summary>
    public bool BuyTimeBonus() {
        if (IsModifyCoinProcess == true) {
            return false;
        }
        if (CanBuyTimeBonus() == false) {
            return false;
        }
        int price = GetTimeBonusCoin();
        Coin -= price;
        TimeBonusLevel += 1;
        ADBrixManager.Instance.Retention(string.Format("TimeLevelUp_{0}", TimeBonusLevel));
        StartCoroutine(ModifyCoin(-1*price));
        return true;
    }
    
    public bool CanBuyComboBonus() {
        if (Coin < GetComboBonusCoin()) {
            return false;
        }
        return true;
    }

    public bool BuyComboBonus() {
        if (IsModifyCoinProcess == true) {
            return false;
        }
        if (CanBuyComboBonus() == false) {
            return false;
        }
        int price = GetComboBonusCoin();
        Coin -= price;
        ComboBonusLevel += 1;
        ADBrixManager.Instance.Retention(string.Format("ComboLevelUp_{0}", ComboBonusLevel));
        StartCoroutine(ModifyCoin(-1*price));
        return true;
    }
    
    /// <summary>
    /// Recomputes Level as floor(sqrt(Exp / 10)) and fires events for each multiple of five
    /// crossed, so a large gain that skips several levels still reports every milestone. Example:
    /// Exp 810 is level 9; adding 190 gives 1000, sqrt(100) = 10, so the loop runs once with i = 10
    /// and sends LevelUp_10 both ways.
    /// </summary>
    public void AddExp(int exp) {
        var oldLevel = Level;
        Exp += exp;
        Level = (int)Math.Sqrt(Exp * 0.1);
        if (oldLevel < Level) {
            for (int i = oldLevel + 1; i <= Level; i++) {
                // First-time events stop after level 295, while retention events go on for every
                // multiple of five.
                if (i % 5 == 0 && i < 300) {
                    ADBrixManager.Instance.FirstTimeExperience(string.Format("LevelUp_{0}", i));
                }
                if (i % 5 == 0) {
                    ADBrixManager.Instance.Retention(string.Format("LevelUp_{0}", i));
                }
            }
        }
    }

    /// <summary>
    /// Used when loading from the server: sets Exp and Level without firing level-up events.
    /// </summary>
    public void SetExp(int exp) {
        Level = (int)Math.Sqrt(exp * 0.1);
        Exp = exp;
    }

    /// <summary>
    /// Level without truncation; the menu shows its integer part as the level and its fraction as
    /// progress.
    /// </summary>
    public double CurrentLevel() {
        return Math.Sqrt(Exp * 0.1); 
    }

	public static string GetDeviceId() {
	 	return SystemInfo.deviceUniqueIdentifier;
	}

	public string GetUserId() {
	 	return user_id;
	}

    /// <summary>
    /// Reads balance and user number from the outer JSON, then the game fields from the compressed
    /// base64 blob in Data.game_data. Coin and UserNo are set before the try, so a bad blob resets
    /// only score, experience and bonus levels to zero. A failure in the outer parse is not caught
    /// here.
    /// </summary>
    private void ParseData(string json_data) {
        JSONNode node = JSONNode.Parse(json_data);
        Coin = node["Data"]["current_currency"].AsInt;
        UserNo = node["Data"]["user_no"].AsInt;
        var game_data = node["Data"]["game_data"];
        Debug.Log("gameData : " + (string)game_data);
        try {
            JSONNode gameNode = JSONNode.LoadFromCompressedBase64(game_data);
            Score = gameNode["highscore"].AsInt;
            SetExp(gameNode["exp"].AsInt);
            // A sync's answer holds the levels it sent: one bought while it was out stays.
            TimeBonusLevel = Math.Max(TimeBonusLevel, gameNode["time_bonus"].AsInt);
            ComboBonusLevel = Math.Max(ComboBonusLevel, gameNode["combo_bonus"].AsInt);
            CoinBonusLevel = Math.Max(CoinBonusLevel, gameNode["coin_bonus"].AsInt);
        } catch (Exception e) {
            Debug.Log("game Data parse exception :" + e.ToString());
            Score = 0;
            SetExp(0);
            TimeBonusLevel = 0;
            ComboBonusLevel = 0;
            CoinBonusLevel = 0;
        }
    }

    /// <summary>
    /// Fetches the user record keyed by the given id and retries once a second, without a limit,
    /// until a request has no error. isInit is set only after ParseData and RefreshUser, so pollers
    /// never see half-loaded data.
    /// </summary>
    public IEnumerator Init(string user_id) {
        this.user_id = user_id;
		string url = string.Format("{0}GetUserInfo?app_key={1}&usn={2}", SERVER_ADDR, app_key, user_id);
        Debug.Log("Init-gameData : " + url);
		WWW www = new WWW (url);
        yield return www;
        while (www.error != null) {
            yield return new WaitForSeconds(1f);
            www = new WWW (url);
            yield return www;
        }
        Debug.Log("Load : " + www.text);
        ParseData(www.text);
		RefreshUser ();
		isInit = true;
        yield break;
    }
    
    /// <summary>
    /// Packs score, Exp and the three bonus levels into compressed base64 and posts them as a form
    /// to UpdateUserInfo. The url string is only logged. The reply is parsed like the init
    /// response, so Coin and the game fields take what the server returns.
    /// </summary>
    public IEnumerator SyncGameInfo() {
        JSONClass data = new JSONClass();
        data["highscore"].AsInt = Score;
        data["exp"].AsInt = Exp;
        data["time_bonus"].AsInt = TimeBonusLevel;
        data["combo_bonus"].AsInt = ComboBonusLevel;
        data["coin_bonus"].AsInt = CoinBonusLevel;
        
        string game_data = data.SaveToCompressedBase64();
        string url = string.Format("{0}UpdateUserInfo?app_key={1}&user_no={2}&game_data={3}", SERVER_ADDR, app_key, UserNo, game_data);
        Debug.Log("Sync-gameData : " + url);
  
        WWWForm form = new WWWForm();
        var headers = form.headers;
         
        if (!headers.Contains("Content-Type")) {
            headers.Add("Content-Type", "application/x-www-form-urlencoded" );      
        }
        form.AddField("app_key", app_key);
        form.AddField("user_no", UserNo);
        form.AddField("game_data", game_data);
        WWW www = new WWW(SERVER_ADDR + "UpdateUserInfo", form.data, headers);
				// The indicator covers only the wait for the reply; its style is set once when the
				// instance is created.
				Handheld.StartActivityIndicator();
        yield return (www);
				Handheld.StopActivityIndicator();
        ParseData(www.text);
        Debug.Log("Sync-gameData result : " + www);
        
        yield break;
    }

    /// <summary>
    /// Waits one frame at a time until no other coin request runs, then claims the flag, so rapid
    /// purchases send their requests one after another. A positive amount becomes a Deposit; zero
    /// or negative becomes a Withdrawal. The quantity is always sent as an absolute value: -45
    /// withdraws 45.
    /// </summary>
    public IEnumerator ModifyCoin(int currency) {
        while (IsModifyCoinProcess == true) {
            yield return null;
        }
        if (IsModifyCoinProcess == false) {
			WWW www = null;
            string url = string.Empty;
     
            IsModifyCoinProcess = true;
            if (currency > 0) {
                currency = Math.Abs(currency);
				url = string.Format("{0}Deposit?user_no={1}&currency_no={2}&quantity={3}&description={4}", SERVER_ADDR, UserNo, CurrencyNo, currency, "ingame_deposit");
            } else {
                currency = Math.Abs(currency);
				url = string.Format("{0}Withdrawal?user_no={1}&currency_no={2}&quantity={3}&description={4}", SERVER_ADDR, UserNo, CurrencyNo, currency, "ingame_withdrawal");
            }
            Debug.Log("SaveCoinUrl : " + url);
			www = new WWW (url);
			Handheld.StartActivityIndicator();
			yield return www;
			Handheld.StopActivityIndicator();
			Debug.Log("Save : " + www.text);
            // The flag clears before the reply is checked, so a failed request still releases
            // waiting calls; on error Coin keeps its locally adjusted value.
            IsModifyCoinProcess = false;
            if (www.error == null) {
                JSONNode data = JSON.Parse(www.text);
                Coin = data["Data"]["current_currency"].AsInt;
            }
            // Every coin change is followed by a full game data sync.
            StartCoroutine(SyncGameInfo());
		}
    }
    
    /// <summary>
    /// Adds the coins locally at once for display, then lets ModifyCoin deposit the amount.
    /// </summary>
    public void AddCoin(int coin) {
        Coin += coin;
        StartCoroutine(ModifyCoin(coin));
    }

	/// <summary>
	/// Overwrites Score as given; it reaches the server on the next sync.
	/// </summary>
	public void SaveScore(int score) {
        Score = score;
	}
	
	public int LoadScore() {
        return Score;
	}

    public void Sync() {
        StartCoroutine(SyncGameInfo());
    }

    /// <summary>
    /// Rank count is the ranking fraction times TotalUser, truncated toward zero.
    /// </summary>
    public long GetRanking() {
        return (long)(GetRankingPercent() * TotalUser());
    }

    /// <summary>
    /// TotalUser becomes the whole seconds from a fixed start moment to now, so it rises by one
    /// each second.
    /// </summary>
    public void RefreshUser() {
        long now = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond;
        long start = new System.DateTime(2014, 2, 4).Ticks / System.TimeSpan.TicksPerSecond;

        totalUser = now - start;
    }
    public long TotalUser() {
        return totalUser;
    }

    /// <summary>
    /// Piecewise linear map from Score to a fraction that falls as Score rises; each band is a line
    /// anchored at its lower bound. Example: Score 0 gives 100000000 / 100000000 = 1.0, and Score
    /// 100 falls in the second band and gives 95000000 / 100000000 = 0.95. Scores of 400000000 or
    /// more return 0.
    /// </summary>
    public double GetRankingPercent() {
        if (Score < 100) {
            return GetRanking(-50000, 100000000, 0, Score);
        } else if (Score < 1000) {
            return GetRanking(-16666.6666666667, 95000000, 100, Score);
        } else if (Score < 10000) {
            return GetRanking(-555.55555555556, 80000000, 1000, Score);
        } else if (Score < 100000) {
            return GetRanking(-366.66666666667, 75000000, 10000, Score);
        } else if (Score < 1000000) {
            return GetRanking(-15.55555555556, 42000000, 100000, Score);
        } else if (Score < 10000000) {
            return GetRanking(-3, 28000000, 1000000, Score);
        } else if (Score < 30000000) { 
            return GetRanking(-0.025, 1000000, 10000000, Score);
        } else if (Score < 70000000) { 
            return GetRanking(-0.01, 500000, 30000000, Score);
        } else if (Score < 100000000) {
            return GetRanking(-0.00233333333, 100000, 70000000, Score);
        } else if (Score < 200000000) {
            return GetRanking(-0.0002995, 30000, 100000000, Score);
        } else if (Score < 300000000) {
            return GetRanking(-0.00000047, 50, 200000000, Score);
        } else if (Score < 400000000) {
            return GetRanking(-0.00000002, 3, 300000000, Score);
        }
        return 0;
    }
    
    /// <summary>
    /// Line with slope m through the point (dx, dy), divided by 100000000 to give a fraction.
    /// </summary>
    private double GetRanking(double m, long dy, long dx, long score) {
        return (m*(score-dx) + dy) / 100000000;
    }
}
