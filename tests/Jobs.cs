// The game's jobs: menu, game, shop, saved progress and the iTween samples, in that order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Drives each job end to end through the Game helpers: a test starts or plays a scene on a device,
/// sends player commands or calls the data manager directly, then checks texts, positions, scores
/// and the console output that Game captures. Playing again with the same device id is how a test
/// reads saved state back from the in-process item server, and Offline runs steps with that server
/// stopped. The tests run one at a time because they share the static player, data manager,
/// environment variables and culture.
/// </summary>
public class Jobs
{
    [Fact]
    public void Menu_shows_the_data_from_the_server_and_keeps_it_current()
    {
        var device = Game.Play();
        var menu = Game.One<main_menu>();
        // The logged request carries the id that Game.Start put in DEVICE_ID as usn, which is what
        // lets a later Play with the same device reach the same user.
        Assert.Contains("GetUserInfo?app_key=0&usn=" + device, Game.Output);
        Assert.Equal(("Coin : 0", "Level : 0 (0.00%)", "0"), (menu.coin.text, menu.level.text, menu.high_score.text));
        // A new user with score 0 sits at the top of the ranking, 100% as in the first
        // Ranking_percent case.
        Assert.EndsWith("(100.00%)", menu.ranking.text);
        Game.Data.AddCoin(1000);
        Game.Data.AddCoin(234);
        Game.Data.SaveScore(5000);
        // The texts are checked only after a tenth of a second of frames, so the menu is expected
        // to pick up the changes within that time, not at once.
        Game.Do("wait 0.1");
        Assert.Equal(("5,000", "Coin : 1,234"), (menu.high_score.text, menu.coin.text));
        // 5000 falls in the band checked in Rules: 0.8 - 4000 × 555.56 / 1e8 ≈ 0.77778, shown as
        // 77.78%.
        Assert.EndsWith("(77.78%)", menu.ranking.text);
        // A fresh start on the same device shows the coins again, so the two AddCoin calls must
        // have reached the server.
        Game.Play(device: device);
        Assert.Equal("Coin : 1,234", Game.One<main_menu>().coin.text);
    }

    [Theory]
    [InlineData("start_button", "game_scene")]
    [InlineData("shop", "shop_ui")]
    public void Menu_start_and_shop_load_their_scene_once_the_data_has_loaded(string button, string scene)
    {
        Game.Start();
        Game.Do("click " + button);
        // Start runs no frame, so the data has not loaded at the first click and the scene must
        // stay; by the second click it is expected to have loaded.
        Assert.Equal("menu_scene", Player.scene);
        Game.Do("click " + button);
        Assert.Equal(scene, Player.scene);
    }

    [Fact]
    public void The_game_starts_once_the_server_answers_after_a_failed_first_request()
    {
        // The first user request fails while the server is stopped, and the server is back once
        // Offline returns.
        Game.Offline(() => Game.Play("game_scene"));
        Assert.Empty(Object.FindObjectsOfType<block_logic>());
        // With the server answering again, the game is expected to retry and build the board
        // within one more second.
        Game.Do("wait 1");
        Assert.NotEmpty(Object.FindObjectsOfType<block_logic>());
    }

    [Fact]
    public void Menu_friend_opens_the_facebook_page()
    {
        Game.Play();
        Game.Do("click friend_button");
        Assert.Contains("OpenURL http://www.facebook.com/WelveNo", Game.Output);
    }

    [Theory]
    [InlineData("coupon", "[ADBrix] ShowCouponDialog()")]
    [InlineData("refresh", "Sync-gameData")]
    public void Menu_coupon_and_refresh_sync_the_data(string button, string said)
    {
        var device = Game.Play();
        Game.Data.SaveScore(4321);
        Game.Do("click " + button);
        Assert.Contains(said, Game.Output);
        // The score shows up after a fresh start, so the click must have sent it to the server.
        Game.Play(device: device);
        Assert.Equal(4321, Game.Data.Score);
    }

    [Fact]
    public void Android_asks_directtap_for_its_starter_finish_screen_and_banner()
    {
        // Set before Play so the scenes see Android from their first frame, and cleared in finally
        // so that a failing step cannot leave later tests on Android.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
        try
        {
            Game.Play();
            Game.Do("key Escape", "click start_button", "wait 0.5");
            // Zero remaining time ends the round on the following frames, as in
            // Result_panel_buttons_lead_on.
            Game.One<Score>().remain_time = 0;
            Game.Do("wait 0.1");
        }
        finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
        // Keeps only the DirectTap lines, trimmed of line endings, and compares them in order, so
        // the order of the calls is part of the job.
        var asked = Game.Output.Split('\n').Where(l => l.StartsWith("[DirectTap]")).Select(l => l.Trim());
        Assert.Equal(new[] { "[DirectTap] Starter.Start(YOUR_DIRECTTAP_APP_ID)", "[DirectTap] Icon.Dismiss()",
            "[DirectTap] FinishScreen.Show()", "[DirectTap] Icon.Dismiss()", "[DirectTap] Banner.Show(BannerPositionBottom)" }, asked);
    }

    [Fact]
    public void A_tap_selects_a_block_and_a_drag_that_makes_a_line_clears_it()
    {
        Game.Play("game_scene");
        // Board sets the bottom row to 0 1 0 0 4 0 1 2. Swapping (0,0) with its right neighbour
        // makes it 1 0 0 0 4, a line of three 0s, and column 1 gets no line since (1,1) is 3.
        Game.Board("01004");
        // 80 blocks at 7 screen units apart, with block (0,0) at world point (-24, -35).
        Assert.Equal(80, Object.FindObjectsOfType<block_logic>().Length);
        var corner = Game.Block(0, 0);
        Assert.Equal(new Vector3(-24, -35, 0), corner.transform.position);
        Player.Press(0, 0);
        // Pressing a block is expected to show it half transparent, and releasing it brings the
        // alpha back to 1.
        Assert.Equal(0.5f, corner.sprite.color.a);
        Player.Release(0, 0);
        Assert.Equal(1f, corner.sprite.color.a);
        int before = Game.Points();
        Game.Do("drag 0 0 7 0", "wait 0.4");
        // 3 blocks × combo 1 × 5 points, with one particle effect per cleared block.
        Assert.Equal(before + 3 * 1 * 5, Game.Points());
        Assert.Equal(3, Object.FindObjectsOfType<ParticleSystem>().Length);
        Assert.Contains("(sound) clear_audio(Clone)", Game.Output);
    }

    [Fact]
    public void An_l_leaves_a_random_block_that_cycles_and_clears_its_colour_when_tapped()
    {
        Game.Play("game_scene");
        // Swapping (3,0) into (2,0) makes row 0 read 0 0 0 2 4 and column 2 read 0 0 0 from row 0
        // up, an L of five blocks that shares (2,0).
        Game.Board("0020", "..0", "..0");
        Game.Do("drag 21 0 14 0", "wait 0.4");
        var random = Game.Block(2, 0);
        Assert.Equal(block_logic.Block_type.RandomBlock, random.GetBlockType());
        var seen = new HashSet<int>();
        for (int i = 0; i < 3; i++)
        {
            // The random block's id is expected to change over three frames.
            Player.Frame();
            seen.Add(random.GetId());
        }
        Assert.True(seen.Count > 1);
        int id = random.GetId(), count = Object.FindObjectsOfType<block_logic>().Count(b => b.GetId() == id), before = Game.Points();
        Game.Do("tap 14 0");
        // The tap clears every block of the id shown at that moment, counted just before, at combo
        // 2 because the L clear came inside the window: count × 2 × 5 points.
        Assert.Equal(before + count * 2 * 5, Game.Points());
        Assert.Equal(block_logic.Block_type.Normal, random.GetBlockType());
    }

    [Fact]
    public void A_cleared_coin_block_adds_5_or_50_coins_and_flies_to_the_counter()
    {
        Game.Play();
        Game.Data.CoinBonusLevel = 97;
        Game.Do("click start_button");
        Game.Board("01004");
        var score = Game.One<Score>();
        int before = int.Parse(score.txt_coin.text);
        Game.Do("drag 0 0 7 0", "wait 0.4");
        int gained = int.Parse(score.txt_coin.text) - before;
        // The check allows only 15 plus a multiple of 45, up to 150, as from three cleared coin
        // blocks of 5 or 50 each, which is why the coin bonus level is set high first.
        Assert.True(gained >= 15 && gained <= 150 && (gained - 15) % 45 == 0, gained.ToString());
        var flying = Object.FindObjectsOfType<tk2dSprite>().Where(c => c.gameObject.name.EndsWith("coin_sprite(Clone)")).Select(c => c.transform).ToList();
        Assert.Equal(3, flying.Count);
        Game.Do("wait 1");
        // Within a second every flying coin is expected to have reached the counter's point and
        // been destroyed.
        Assert.All(flying, c => Assert.Equal(new Vector3(-30, 40, -1), c.position));
        Assert.All(flying, c => Assert.True(c.gameObject == null));
    }

    [Fact]
    public void Clears_inside_the_window_chain_the_combo_and_colour_the_background()
    {
        Game.Play("game_scene");
        // Row 6 is 2 3 4 0 3 2 3 3, and swapping (4,6) with (5,6) makes 2 3 4 0 2 3 3 3, a second
        // line of three right after the first.
        Game.Board("01004", "", "", "", "", "", "23403233");
        Game.Do("drag 0 0 7 0", "drag 28 42 35 42", "wait 0.6");
        var score = Game.One<Score>();
        Assert.Equal((2, "2 combo!!!"), (score.GetSeq(), score.txt_combo.text));
        var bg = Game.One<main>().bg.color;
        Assert.Equal(Color.Lerp(new Color(0.19f, 0.30f, 0.47f, 0.1f), new Color(0.39f, 0.13f, 0.13f, 1.0f), 0.06f), bg);
        float alpha = score.txt_combo.color.a;
        Game.Do("wait 0.15");
        // The combo text fades by at least a tenth of alpha in 0.15 s while staying at or above
        // 1.5.
        Assert.InRange(score.txt_combo.color.a, 1.5f, alpha - 0.1f);
    }

    [Fact]
    public void Time_runs_60_s_plus_the_bonus_then_the_result_panel_shows_and_saves()
    {
        Game.Play();
        Game.Data.TimeBonusLevel = 3;
        // 1000 exp is level 10, which gives the 1% bonus checked below.
        Game.Data.SetExp(1000);
        Game.Do("click start_button");
        Game.Board("01004");
        Game.Do("drag 0 0 7 0", "wait 55");
        var score = Game.One<Score>();
        var panel = Game.One<time_up_score>();
        // Counting the 6.1 s that Board waits, the round is checked still running at about 61 s
        // and over at about 63 s, so the level 3 time bonus must carry it past 60 s.
        Assert.False(score.IsGameEnd());
        Game.Do("wait 2");
        Assert.True(score.IsGameEnd());
        Assert.Equal("Time Up", score.txt_time.text);
        Assert.Equal(new Vector3(1.19f, 6.19f, -7f), panel.transform.position);
        // Total and coin each gain 1% with integer division: 12,345 points would give a bonus of
        // 123 and a total of 12,468.
        int points = Game.Points(), total = points + points / 100, coin = int.Parse(score.txt_coin.text);
        Assert.Equal($"Total : {total:#,0}", panel.txt_total.text);
        Assert.Equal($"Bonus : {points / 100:#,0} (1%)", panel.txt_bonus.text);
        Assert.Equal((total, true), (Game.Data.Score, panel.txt_highscore.renderer.enabled));
        Assert.Equal(coin + coin / 100, Game.Data.Coin);
        Assert.NotEqual("", panel.txt_hint.text);
    }

    [Fact]
    public void The_result_is_saved_when_the_coin_deposit_fails()
    {
        var device = Game.Play("game_scene");
        Game.Board("01004");
        Game.Do("drag 0 0 7 0");
        var score = Game.One<Score>();
        // Runs frames with the server stopped until the round ends, so the coin deposit at the end
        // fails while the result is still expected to be saved.
        Game.Offline(() => { while (!score.IsGameEnd()) Player.Frame(); });
        Game.Do("wait 0.1");
        int saved = Game.Data.Score;
        Game.Play(device: device);
        Assert.Equal((true, saved), (saved > 0, Game.Data.Score));
    }

    [Theory]
    [InlineData("btn_retry", "game_scene", "Retention(GoGame, game_end)")]
    [InlineData("btn_main", "menu_scene", "Retention(GoMain, game_end)")]
    [InlineData("btn_shop", "shop_ui", "Retention(GoShop, game_end)")]
    public void Result_panel_buttons_lead_on(string button, string scene, string said)
    {
        Game.Play("game_scene");
        Game.One<Score>().remain_time = 0;
        Game.Do("wait 0.1", "click " + button);
        Assert.Equal(scene, Player.scene);
        Assert.Contains(said, Game.Output);
    }

    [Fact]
    public void Pause_stops_time_until_continue_and_the_background_pauses_a_running_game()
    {
        Game.Play("game_scene");
        var score = Game.One<Score>();
        Game.Do("click pause_btn");
        float left = score.remain_time;
        Game.Do("wait 1");
        // While paused, timeScale is 0 and the remaining time must not move at all.
        Assert.Equal((0f, left), (Time.timeScale, score.remain_time));
        Game.Do("click continue_btn", "wait 1");
        Assert.True(score.remain_time < left);
        // The pause command stands for the app going to the background: it pauses a running game,
        // but after the round has ended it leaves timeScale at 1.
        Game.Do("pause");
        Assert.Equal(0f, Time.timeScale);
        Game.Do("resume", "click continue_btn");
        score.remain_time = 0;
        Game.Do("wait 0.1", "pause");
        Assert.Equal(1f, Time.timeScale);
    }

    [Theory]
    [InlineData("key Escape")]
    [InlineData("click back_to_main_btn")]
    public void Escape_and_back_to_main_lead_to_the_menu(string command)
    {
        Game.Play("game_scene");
        Game.Do(command);
        Assert.Equal("menu_scene", Player.scene);
    }

    [Fact]
    public void Shop_buys_a_bonus_on_the_server_and_refuses_with_too_few_coins()
    {
        var device = Game.Play("shop_ui");
        // The wait lets the coin change finish, since Rules shows a buy is refused while one is
        // under way. The first combo bonus costs 5, leaving 5, and the next costs 20.
        Game.Data.AddCoin(10);
        Game.Do("wait 0.1", "click btn_combobonus", "wait 0.1");
        var shop = Game.One<shop_menu>();
        Assert.Equal((1, 5), (Game.Data.ComboBonusLevel, Game.Data.Coin));
        Assert.Equal(("Coin : 5", "+2 : 20 Coin"), (shop.txt_coin.text, shop.txt_combo_bonus_btn.text));
        var at = shop.btn_combobonus.transform.position;
        Game.Do("click btn_combobonus");
        Assert.Equal(1, Game.Data.ComboBonusLevel);
        // The refused buy leaves the level and shows the warning. After 1.5 s the shaken button is
        // back on its exact spot, as the shake ends on its start point, and the warning has faded
        // below zero alpha.
        Assert.True(shop.txt_not_enough_coin.renderer.enabled);
        Game.Do("wait 1.5");
        Assert.Equal(at, shop.btn_combobonus.transform.position);
        Assert.True(shop.txt_not_enough_coin.color.a < 0);
        Game.Play(device: device);
        Assert.Equal((1, 5), (Game.Data.ComboBonusLevel, Game.Data.Coin));
    }

    [Fact]
    public void A_bonus_bought_while_the_last_buys_sync_is_out_is_kept()
    {
        var device = Game.Play("shop_ui");
        Game.Data.AddCoin(30);
        // Two buys in a row cost 5 then 20, so 30 leaves 5 at level 2. The second is sent while
        // the first one's sync is still out, and the fresh start shows both kept.
        Game.Do("wait 0.1", "click btn_combobonus", "click btn_combobonus", "wait 0.1");
        Game.Play(device: device);
        Assert.Equal((2, 5), (Game.Data.ComboBonusLevel, Game.Data.Coin));
    }

    [Theory]
    [InlineData("click btn_gameStart", "game_scene", "Retention(GoGame, shop)")]
    [InlineData("click btn_menu", "menu_scene", "Retention(GoMain, shop)")]
    [InlineData("key Escape", "menu_scene", "")]
    [InlineData("click btn_coupon", "shop_ui", "ShowCouponDialog()")]
    public void Shop_buttons(string command, string scene, string said)
    {
        Game.Play("shop_ui");
        Game.Do(command);
        Assert.Equal(scene, Player.scene);
        // An empty expected text matches any output, so the Escape case is checked by scene alone.
        Assert.Contains(said, Game.Output);
    }

    [Theory]
    [InlineData("ko-KR", "[ADBrix] ShowOfferall()")]
    [InlineData("en-US", "[Tapjoy] ShowOffers()")]
    public void Free_coin_shows_the_offerwall_of_the_systems_language_and_syncs(string culture, string said)
    {
        var device = Game.Play("shop_ui");
        Game.Data.SaveScore(99);
        var was = CultureInfo.CurrentCulture;
        // The culture decides which offerwall is asked for, and it is put back in finally for the
        // later tests.
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try { Game.Do("click btn_freeCoin"); }
        finally { CultureInfo.CurrentCulture = was; }
        Assert.Contains(said, Game.Output);
        Game.Play(device: device);
        Assert.Equal(99, Game.Data.Score);
    }

    [Fact]
    public void Saved_progress_comes_back_on_the_next_start_of_the_device()
    {
        var device = Game.Play();
        Game.Data.SaveScore(777);
        Game.Data.SetExp(1000);
        (Game.Data.TimeBonusLevel, Game.Data.ComboBonusLevel, Game.Data.CoinBonusLevel) = (1, 2, 3);
        Game.Data.Sync();
        Game.Play(device: device);
        var data = Game.Data;
        // 1000 exp comes back as level 10.0, exactly on a level, hence the 0.00% shown beside it.
        Assert.Equal((777, 10.0, 1, 2, 3), (data.Score, data.CurrentLevel(), data.TimeBonusLevel, data.ComboBonusLevel, data.CoinBonusLevel));
        Assert.Equal("Level : 10 (0.00%)", Game.One<main_menu>().level.text);
    }

    [Fact]
    public void Itween_samples_move_and_swing_and_the_info_button_opens_the_page()
    {
        Game.Start("itween_sample");
        var moved = Game.One<MoveSample>().transform;
        var swung = Game.One<RotateSample>().transform;
        var xs = new List<float>();
        var angles = new List<float>();
        for (int i = 0; i < 90; i++)
        {
            Player.Frame();
            xs.Add(moved.position.x);
            angles.Add(swung.eulerAngles.x);
        }
        // X must reach exactly 2 and later exactly 0 again within 90 frames, and likewise the
        // angle 90 then 0: a pingpong tween lands exactly on each end before it turns.
        Assert.True(xs.IndexOf(0f, xs.IndexOf(2f)) > 0);
        Assert.True(angles.IndexOf(0f, angles.IndexOf(90f)) > 0);
        Assert.Contains("iTween works with C#, JavaScript and Boo. For full documentation and examples visit:", Player.gui);
        Game.Do("click http://itween.pixelplacement.com");
        Assert.Contains("OpenURL http://itween.pixelplacement.com", Game.Output);
    }
}
