/*
 * Drives the menu scene: wires its buttons and, every frame, writes coin, level, high score and
 * ranking from the shared data manager into text meshes. Scene changes and the one-time startup
 * events wait for the data manager to finish loading, and coming back to the menu triggers a sync.
 */
using UnityEngine;

public class main_menu : MonoBehaviour {

    public tk2dUIItem start_button;
    public tk2dUIItem shop;
    public tk2dTextMesh high_score;
    public tk2dTextMesh ranking;
    public tk2dTextMesh level;
    public tk2dTextMesh coin;
    public tk2dUIItem friend_button;
    bool isStart = false;

    void Start() {
        start_button.OnClick += OnStart;
        shop.OnClick += OnShop;
        friend_button.OnClick += OnFriend;

        // Plugin calls only run on an Android device build.
        if (Application.platform == RuntimePlatform.Android &&  ! Application.isEditor) {
            new DirectTapPluginAndroid.Starter("YOUR_DIRECTTAP_APP_ID").SetFullScreenOrientation(2).Start();
            DirectTapPluginAndroid.Icon.Dismiss();
        }

        
    }

    void OnFriend() {
        Application.OpenURL("http://www.facebook.com/WelveNo");
    }

    void Awake() {
        
        // On the first visit the instance getter starts loading instead, so a sync only happens
        // when returning to the menu with data already loaded.
        if (game_data_manager.instance.IsInit() == true) {
            game_data_manager.instance.Sync();
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Startup events are sent once, on the first frame after loading completes.
        if (isStart == false && game_data_manager.instance.IsInit() == true) {
            ADBrixManager.Instance.Retention("Init", string.Format("level_{0}", (int)game_data_manager.instance.CurrentLevel()));
            ADBrixManager.Instance.SetUserId(game_data_manager.instance.user_id);
            ADBrixManager.Instance.FirstTimeExperience("GameStart");
            ADBrixManager.Instance.ShowAD("main");
            isStart = true;
        }

        coin.text = string.Format("Coin : {0:#,0}", game_data_manager.instance.Coin);
        // Shows the fraction of the level as a percentage: CurrentLevel 10.25 displays Level : 10
        // (25.00%).
        level.text = string.Format("Level : {0:#,0} ({1:0.00}%)", (int)game_data_manager.instance.CurrentLevel(), (game_data_manager.instance.CurrentLevel() * 100) % 100);
        high_score.text = string.Format("{0:#,0}", game_data_manager.instance.LoadScore());
        // Rank count and the ranking fraction as a percentage, both recomputed every frame.
        ranking.text = string.Format("{0:#,0} ({1:0.00}%)", game_data_manager.instance.GetRanking(), game_data_manager.instance.GetRankingPercent() * 100);

        if (Input.GetKeyDown(KeyCode.Escape) && Application.platform == RuntimePlatform.Android && ! Application.isEditor) {
            new DirectTapPluginAndroid.FinishScreen().SetNoWait(true).Show();
        }
    }
	void ButtonDown() {
		print("Button Down");
	}
    
    void OnRefresh() {
        if (game_data_manager.instance.IsInit() == true) {
            game_data_manager.instance.Sync();
        }

    }
    void OnCoupon() {
        ADBrixManager.Instance.Retention("CouponClick");
        ADBrixManager.Instance.FirstTimeExperience("CouponClick");
        MobileMediation.Instance.Login();
        MobileMediation.Instance.ShowCouponDialog();
    }
    void OnShop() {
        if (game_data_manager.instance.IsInit() == true) {
            ADBrixManager.Instance.Retention("GoShop", "main");
            Application.LoadLevel("shop_ui");
        }
    }
    void OnStart() {
        if (game_data_manager.instance.IsInit() == true) {
            ADBrixManager.Instance.Retention("GoGame", "main");
            Application.LoadLevel("game_scene");
        }
    }
}
