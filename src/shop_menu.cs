/*
 * Runs a shop screen where coins buy levels of time, combo and coin-find bonuses, with all values
 * read and bought through game_data_manager.instance. Start fills the labels and wires each button
 * to a handler. Each purchase handler does nothing while a coin change is pending; on success it
 * refreshes the labels, and on failure it shakes the buttons and shows a warning that Update fades
 * out. Update redraws the coin count every frame. Once the data manager reports init, Update runs
 * a one-time setup guarded by isStart.
 */
using UnityEngine;

public class shop_menu : MonoBehaviour {

	public tk2dTextMesh txt_coin;
	public tk2dTextMesh txt_not_enough_coin;
	public tk2dTextMesh txt_time_bonus;
	public tk2dTextMesh txt_combo_bonus;
	public tk2dTextMesh txt_coin_bonus;
	public tk2dTextMesh txt_time_bonus_btn;
	public tk2dTextMesh txt_combo_bonus_btn;
	public tk2dTextMesh txt_coin_bonus_btn;

	public tk2dUIItem btn_timebonus;
	public tk2dUIItem btn_combobonus;
	public tk2dUIItem btn_coinbonus;
	public tk2dUIItem btn_coupon;
	public tk2dUIItem btn_gameStart;
	public tk2dUIItem btn_menu;
	public tk2dUIItem btn_freeCoin;

	/// <summary>
	/// Time the not-enough-coin warning was last shown; Update derives the warning's alpha from it
	/// every frame.
	/// </summary>
	private float last_delta;
	/// <summary>
	/// Set after the first frame in which the data manager is initialized, so the setup block in
	/// Update runs only once per scene.
	/// </summary>
	private bool isStart;

	// Use this for initialization
	void Start () {
		UpdateShopUI();

		btn_gameStart.OnClick += RetryGame;
		btn_menu.OnClick += GotoMain;
		btn_timebonus.OnClick += BuyTimeBonus;
		btn_combobonus.OnClick += BuyComboBoost;
		btn_coinbonus.OnClick += BuyCoinBonus;
		btn_coupon.OnClick += OnCoupon;
		btn_freeCoin.OnClick += FreeCoin;
	}

	void Awake () {
		// Sync runs here only if the manager is already initialized; otherwise Update keeps
		// skipping its setup block until IsInit turns true.
		if( game_data_manager.instance.IsInit() )
		{
			game_data_manager.instance.Sync();
		}
	}

	private void UpdateShopUI()
	{
		txt_coin.text = string.Format( "Coin : {0}", game_data_manager.instance.Coin );
		txt_time_bonus.text = string.Format( "Time Bonus : +{0} sec", game_data_manager.instance.TimeBonusLevel );
		txt_combo_bonus.text = string.Format( "Combo Boost : +{0} combo", game_data_manager.instance.ComboBonusLevel );
		// The shown find rate is the level plus 3, so level 2 displays +5%.
		txt_coin_bonus.text = string.Format( "Coin Find Rate : +{0}% find", 3 + game_data_manager.instance.CoinBonusLevel );

		// Button labels preview the next level and its price, so a time bonus at level 4 shows
		// "+5" with the cost from GetTimeBonusCoin.
		txt_time_bonus_btn.text = string.Format( "+{0} : {1} Coin", game_data_manager.instance.TimeBonusLevel + 1, game_data_manager.instance.GetTimeBonusCoin() );
		txt_combo_bonus_btn.text = string.Format( "+{0} : {1} Coin", game_data_manager.instance.ComboBonusLevel + 1, game_data_manager.instance.GetComboBonusCoin() );
		txt_coin_bonus_btn.text = string.Format( "+{0}% : {1} Coin", 3 + ( game_data_manager.instance.CoinBonusLevel + 1 ), game_data_manager.instance.GetCoinBonusCoin() );

		// A tk2dTextMesh does not show a new text until Commit is called.
		txt_coin.Commit();
		txt_time_bonus.Commit();
		txt_combo_bonus.Commit();
		txt_coin_bonus.Commit();
		txt_combo_bonus_btn.Commit();
		txt_time_bonus_btn.Commit();
		txt_coin_bonus_btn.Commit();

		// Every refresh hides the warning, so a successful purchase clears an earlier failure
		// message.
		txt_not_enough_coin.renderer.enabled = false;
	}

	private void OnCoupon()
	{
		ADBrixManager.Instance.Retention( "CouponClick" );
		ADBrixManager.Instance.FirstTimeExperience( "CouponClick" );
		MobileMediation.Instance.Login();
		MobileMediation.Instance.ShowCouponDialog();
	}

	private void FreeCoin()
	{
		ADBrixManager.Instance.Retention( "OfferwallClick" );
		MobileMediation.Instance.Login();
		MobileMediation.Instance.ShowOfferwall();
	}

	private void BuyCoinBonus()
	{
		// Clicks are ignored while IsModifyCoinProcess is true, so a second purchase cannot start
		// during a pending coin change.
		if( game_data_manager.instance.IsModifyCoinProcess )
			return;

		// A false result is handled as too few coins: the warning is shown and the free-coin
		// button is shaken to point at it.
		if( game_data_manager.instance.BuyCoinBonus() )
		{
			ADBrixManager.Instance.Retention( "BuyCoinBonus" );
			UpdateShopUI();
		}
		else
		{
			iTween.ShakePosition( btn_coinbonus.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			iTween.ShakePosition( btn_freeCoin.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			txt_not_enough_coin.renderer.enabled = true;
			// Storing the time restarts the fade that Update applies.
			last_delta = Time.time;
		}
	}

	private void BuyTimeBonus()
	{
		if( game_data_manager.instance.IsModifyCoinProcess )
			return;

		if( game_data_manager.instance.BuyTimeBonus() )
		{
			ADBrixManager.Instance.Retention( "BuyTimeBonus" );
			UpdateShopUI();
		}
		else
		{
			iTween.ShakePosition( btn_timebonus.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			iTween.ShakePosition( btn_freeCoin.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			txt_not_enough_coin.renderer.enabled = true;
			last_delta = Time.time;
		}
	}

	private void BuyComboBoost()
	{
		if( game_data_manager.instance.IsModifyCoinProcess )
			return;

		if( game_data_manager.instance.BuyComboBonus() )
		{
			ADBrixManager.Instance.Retention( "BuyComboBoost" );
			UpdateShopUI();
		}
		else
		{
			iTween.ShakePosition( btn_combobonus.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			iTween.ShakePosition( btn_freeCoin.gameObject, iTween.Hash( "x", 3f, "time", 0.2f ) );
			txt_not_enough_coin.renderer.enabled = true;
			last_delta = Time.time;
		}
	}

	private void RetryGame()
	{
		ADBrixManager.Instance.Retention( "GoGame", "shop" );
		Application.LoadLevel( "game_scene" );
	}

	private void GotoMain()
	{
		ADBrixManager.Instance.Retention( "GoMain", "shop" );
		Application.LoadLevel( "menu_scene" );
	}

	// Update is called once per frame
	void Update () {
		// Alpha is 1.3 minus the seconds since the last failure: after 0.3 s it is 1.0, and after
		// 1.3 s it is 0. Values below zero keep the text invisible.
		float alpha = 1.3f - ( Time.time - last_delta );
		Color color = txt_not_enough_coin.color;
		color.a = alpha;
		txt_not_enough_coin.color = color;

		// Redrawn every frame, even before init, so the label follows coin changes made outside
		// the shop's own purchases.
		txt_coin.text = string.Format( "Coin : {0}", game_data_manager.instance.Coin );
		txt_coin.Commit();

		if( !game_data_manager.instance.IsInit() )
			return;

		if( !isStart )
		{
			UpdateShopUI();
			ADBrixManager.Instance.Retention( "InShop" );
			ADBrixManager.Instance.SetUserId( game_data_manager.instance.user_id );
			ADBrixManager.Instance.ShowAD( "inshop" );
			isStart = true;
		}

		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			Application.LoadLevel( "menu_scene" );
		}
	}
}
