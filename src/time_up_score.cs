/*
 * Shows the end-of-round results panel. Start parks the panel off screen and wires the retry, main
 * and shop buttons. ShowTimeUp receives the round's score and coins and adds a bonus based on the
 * player's level. It grants experience and coins through game_data_manager, slides the panel into
 * view and fills the labels. It also saves a new high score and toggles the high-score and
 * level-up markers.
 */
using UnityEngine;

public class time_up_score : MonoBehaviour {

	public tk2dTextMesh txt_score;
	public tk2dTextMesh txt_highscore;
	public tk2dTextMesh txt_bonus;
	public tk2dTextMesh txt_total;
	public tk2dTextMesh txt_hint;
	public tk2dTextMesh txt_level;
	public tk2dTextMesh txt_exp;
	public tk2dTextMesh txt_coin;
	public tk2dTextMesh txt_total_coin;
	public tk2dTextMesh txt_levelup;

	public tk2dUIItem btn_retry;
	public tk2dUIItem btn_main;
	public tk2dUIItem btn_shop;

	/// <summary>
	/// Holds the total including the level bonus once ShowTimeUp has run.
	/// </summary>
	private int score;

	// Use this for initialization
	void Start () 
	{
		// Off-screen start position; ShowTimeUp moves the panel to x 1.19 at the same y.
		transform.position = new Vector3( -55f, 6.19f, -5f );

		btn_retry.OnClick += RetryGame;
		btn_main.OnClick += GotoMain;
		btn_shop.OnClick += GotoShop;
	}

	private void RetryGame()
	{
		ADBrixManager.Instance.Retention( "GoGame", "game_end" );
		Application.LoadLevel( "game_scene" );
	}

	private void GotoMain()
	{
		ADBrixManager.Instance.Retention( "GoMain", "game_end" );
		Application.LoadLevel( "menu_scene" );
	}

	private void GotoShop()
	{
		ADBrixManager.Instance.Retention( "GoShop", "game_end" );
		Application.LoadLevel( "shop_ui" );
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

	public void ShowTimeUp( int score, int coin )
	{
		// The banner is shown only on Android devices, not in the editor.
		if( Application.platform == RuntimePlatform.Android && !Application.isEditor )
		{
			new DirectTapPluginAndroid.Banner().SetBannerPosition( "BannerPositionBottom" ).Show();
		}

		ADBrixManager.Instance.SetUserId( game_data_manager.instance.user_id );
		ADBrixManager.Instance.ShowAD( "stage_end" );

		this.score = score;
		int baseScore = score;
		int levelBefore = (int)game_data_manager.instance.CurrentLevel();
		// The bonus is 0.1% per whole level, truncated: at level 12 with a score of 50,000 it is
		// (int)(50000 × 0.012) = 600. Coins use the same rate.
		int scoreBonus = (int)( baseScore * ( levelBefore * 0.001 ) );
		int coinBonus = (int)( coin * ( levelBefore * 0.001 ) );
		this.score = baseScore + scoreBonus;

		// The fractional level is read before AddExp, so the gain from this round can be measured
		// as a difference.
		double levelBeforeExact = game_data_manager.instance.CurrentLevel();
		// Experience is 1% of the total score, truncated: 50,600 gives 506.
		int exp = (int)( this.score * 0.01 );
		game_data_manager.instance.AddExp( exp );
		int levelAfter = (int)game_data_manager.instance.CurrentLevel();
		double levelAfterExact = game_data_manager.instance.CurrentLevel();
		double levelGain = levelAfterExact - levelBeforeExact;

		game_data_manager.instance.AddCoin( coin + coinBonus );
		int totalCoin = game_data_manager.instance.Coin;

		iTween.MoveTo( gameObject, iTween.Hash( "x", 1.19f, "y", 6.19f, "z", -7f, "time", 0.3f ) );

		txt_score.text = string.Format( "Score : {0:#,0}", baseScore );
		// The percentage shown is levelBefore × 0.1, so level 12 shows 1.2%.
		txt_bonus.text = string.Format( "Bonus : {0:#,0} ({1}%)", scoreBonus, levelBefore * 0.1 );
		txt_total.text = string.Format( "Total : {0:#,0}", this.score );
		// The progress is the fractional part of the level: 12.345 becomes 34.50%.
		txt_level.text = string.Format( "Level : {0:#,0} ({1:0.00}%)", levelAfter, levelAfterExact * 100d % 100d );
		txt_exp.text = string.Format( "EXP : {0:#,0}(+{1:0.00}%)", exp, levelGain * 100d );
		txt_coin.text = string.Format( "Coin : {0:#,0}(bonus: {1})", coin + coinBonus, coinBonus );
		txt_total_coin.text = string.Format( "Total Coin: {0:#,0}", totalCoin );

		txt_score.Commit();
		txt_bonus.Commit();
		txt_total.Commit();
		txt_level.Commit();
		txt_exp.Commit();
		txt_coin.Commit();
		txt_total_coin.Commit();

		// Random.Range with int arguments excludes the upper bound, so it returns 0 to 4 and every
		// case is covered.
		switch( Random.Range( 0, 5 ) )
		{
		case 0:
			txt_hint.text = "Too Short? Visit Shop!";
			break;
		case 1:
			txt_hint.text = "Too Low Coin? Visit Shop!";
			break;
		case 2:
			txt_hint.text = "Too Low Combo? Visit Shop!";
			break;
		case 3:
			txt_hint.text = "Do you know adbrix?";
			break;
		case 4:
			txt_hint.text = "I like beer...";
			break;
		}
		txt_hint.Commit();

		int highScore = game_data_manager.instance.Score;
		// The stored high score is replaced only when the bonus-included total is strictly greater
		// than it.
		if( this.score > highScore )
		{
			txt_highscore.renderer.enabled = true;
			game_data_manager.instance.SaveScore( this.score );
		}
		else
		{
			txt_highscore.renderer.enabled = false;
		}

		// The level-up marker appears only when the whole-number level has increased.
		if( levelBefore < levelAfter )
		{
			txt_levelup.renderer.enabled = true;
		}
		else
		{
			txt_levelup.renderer.enabled = false;
		}
	}
}
