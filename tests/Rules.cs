// The rules, branches and error paths that the jobs rest on.
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks single rules through the same Game helpers: which special block a line of four or five
/// leaves, a swap that clears nothing, burning blocks setting each other off frame by frame, combo
/// and level arithmetic, refused buys, ranking bands and the time-up panel. Most cases either build
/// a known board or call the scoring and data methods directly and compare the points.
/// </summary>
public class Rules
{
    [Theory]
    [InlineData("0010", block_logic.Block_type.Burning, 3)]
    [InlineData("001003", block_logic.Block_type.RandomBlock, 4)]
    public void Four_in_a_line_leave_a_burning_block_and_five_a_random_block(string bottom, block_logic.Block_type left, int cleared)
    {
        Game.Play("game_scene");
        // Swapping (2,1) down into (2,0) makes a run of four or five 0s along row 0. One block
        // stays behind as the special block at (2,0), so only three or four are scored at 5 points
        // each.
        Game.Board(bottom, "..0");
        int before = Game.Points();
        Game.Do("drag 14 7 14 0", "wait 0.4");
        Assert.Equal(left, Game.Block(2, 0).GetBlockType());
        Assert.Equal(before + cleared * 5, Game.Points());
    }

    [Fact]
    public void A_swap_that_makes_no_line_shakes_back()
    {
        Game.Play("game_scene");
        Game.Board();
        var first = Game.Block(0, 0);
        var second = Game.Block(1, 0);
        int before = Game.Points();
        // With the default board, row 0 is 0 1 2 3 4 0 1 2, and no swap there lines up three. Both
        // blocks return to their cells and their positions, and no points are added.
        Game.Do("drag 0 0 7 0", "wait 1");
        Assert.Same(first, Game.Block(0, 0));
        Assert.Same(second, Game.Block(1, 0));
        Assert.Equal(new Vector3(-24, -35, 0), first.transform.position);
        Assert.Equal(before, Game.Points());
    }

    [Fact]
    public void A_burning_block_in_another_ones_blast_clears_its_own_3_by_3_on_the_next_frame()
    {
        Game.Play("game_scene");
        Game.Board("01004");
        var first = Game.Block(3, 0);
        // (3,0) lies in the line cleared below, and (4,0) lies inside its 3 by 3 blast, while
        // (5,1) lies only inside the blast of (4,0).
        first.SetBurning();
        Game.Block(4, 0).SetBurning();
        var beyond = Game.Block(5, 1);
        Game.Do("drag 0 0 7 0");
        for (int i = 0; i < 30 && first.GetPosition().y == 0; i++) Player.Frame();
        Assert.Equal(block_logic.Block_type.Burning, Game.Block(4, 0).GetBlockType());
        Assert.Same(beyond, Game.Block(5, 1));
        Player.Frame();
        // One frame later the second blast has cleared (5,1), which is expected to appear at row 8
        // or higher.
        Assert.True(beyond.GetPosition().y >= 8);
    }

    [Fact]
    public void Combo_chains_inside_its_window_by_the_bonus_level_plus_one_and_restarts_after()
    {
        Game.Play("game_scene");
        Game.Board();
        var score = Game.One<Score>();
        Game.Data.ComboBonusLevel = 2;
        int before = Game.Points();
        score.BlockClear(3);
        score.BlockClear(3);
        Game.Do("wait 2.1");
        score.BlockClear(3);
        Player.Frame();
        // With bonus level 2 the combo goes up by 3 on a chained clear: 3 × 5 × 1 = 15, then 3 × 5
        // × 4 = 60. After the 2.1 s wait it starts again at 1, giving another 15.
        Assert.Equal(before + 15 + 60 + 15, Game.Points());
        Assert.Equal(1, score.GetSeq());
    }

    [Fact]
    public void A_buy_needs_enough_coins_and_no_coin_change_under_way()
    {
        Game.Play();
        var data = Game.Data;
        // With no coins the buy fails. Right after AddCoin it still fails, as the coin change is
        // under way, and after the wait it succeeds for 5. The coin bonus is then refused because
        // that buy's coin change is still out.
        Assert.False(data.BuyTimeBonus());
        data.AddCoin(10);
        Assert.False(data.BuyTimeBonus());
        Game.Do("wait 0.1");
        Assert.True(data.BuyTimeBonus());
        Assert.False(data.BuyCoinBonus());
        Game.Do("wait 0.1");
        Assert.Equal((1, 0, 5), (data.TimeBonusLevel, data.CoinBonusLevel, data.Coin));
    }

    [Fact]
    public void Exp_makes_the_level_the_root_of_a_tenth_and_marks_every_fifth_level()
    {
        Game.Play();
        Game.Data.AddExp(1000);
        Game.Data.AddExp(210);
        // 1210 exp gives the level √(1210 / 10) = 11. Passing levels 5 and 10 sends their events,
        // while 11 is not a multiple of 5 and sends none.
        Assert.Equal(11.0, Game.Data.CurrentLevel());
        Assert.Contains("[ADBrix] FirstTimeExperience(LevelUp_5)", Game.Output);
        Assert.Contains("[ADBrix] Retention(LevelUp_10)", Game.Output);
        Assert.DoesNotContain("LevelUp_11", Game.Output);
    }

    [Theory]
    [InlineData(0, 1.0)]
    [InlineData(500, 0.95 - 400 * 16666.6666666667 / 1e8)]
    [InlineData(5000, 0.8 - 4000 * 555.55555555556 / 1e8)]
    [InlineData(400000000, 0)]
    public void Ranking_percent_falls_by_its_band(int score, double percent)
    {
        Game.Play();
        Game.Data.SaveScore(score);
        Assert.Equal(percent, Game.Data.GetRankingPercent(), 9);
    }

    [Fact]
    public void Time_up_adds_the_level_bonus_and_keeps_only_a_new_high_score()
    {
        Game.Play("game_scene");
        Game.Data.SetExp(4000);
        var panel = Game.One<time_up_score>();
        panel.ShowTimeUp(100000, 100);
        // 4000 exp is level 20, so the bonus is 2%: 100,000 gets 2,000 and 100 coins get 2.
        Assert.Equal(("Bonus : 2,000 (2%)", "Total : 102,000", "Coin : 102(bonus: 2)"), (panel.txt_bonus.text, panel.txt_total.text, panel.txt_coin.text));
        Assert.Equal((102000, true, true), (Game.Data.Score, panel.txt_highscore.renderer.enabled, panel.txt_levelup.renderer.enabled));
        // A lower total keeps the saved 102,000 and hides both the high score mark and the level
        // up mark.
        panel.ShowTimeUp(500, 0);
        Assert.Equal((102000, false, false), (Game.Data.Score, panel.txt_highscore.renderer.enabled, panel.txt_levelup.renderer.enabled));
    }
}
