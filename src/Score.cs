/*
 * Tracks one timed round. Update waits for game_data_manager to initialise, adds the time bonus
 * once, then counts down remain_time and redraws the combo, score, coin and time labels each
 * frame. When time runs out, it shows the results and reports a retention event exactly once.
 * BlockClear is called for each clear to extend or reset the combo and add points.
 */
using UnityEngine;

public class Score : MonoBehaviour
{
	public tk2dTextMesh txt_combo;
	public tk2dTextMesh txt_score;
	public tk2dTextMesh txt_comment;
	public tk2dTextMesh txt_time;
	public tk2dTextMesh txt_coin;
	public time_up_score time_up;
	public float combo_remain_seconds;
	public float remain_time = 60.0f;

	int combo;
	int seq;
	int score;
	int coin;
	int total_block_count;
	float last_delta;
	bool is_time_up;

	
	bool isStart = false;
	
	public bool IsGameEnd()
	{
		return is_time_up;
	}

	void Start()
	{
		last_delta = Time.time;
	}

	void Update()
	{
		if(!game_data_manager.instance.IsInit())
		{
			return;
		}

		if(!isStart)
		{
			last_delta = Time.time;
			remain_time += game_data_manager.instance.TimeBonusLevel;
			isStart = true;
		}

		// Label alpha is the time left in the combo window: with a 2 s window and 1.5 s elapsed,
		// alpha is 0.5.
		float alpha =  combo_remain_seconds - (Time.time - last_delta);
		var color = txt_combo.color;
		color.a = alpha;
		txt_combo.color = color;
		txt_combo.text = string.Format("{0} combo!!!", combo);
		txt_combo.Commit();

		txt_score.text = string.Format("Score: {0:#,0}", score);
		txt_score.Commit();

		txt_coin.text = string.Format("{0}", coin);
		txt_coin.Commit();

		if( remain_time > 0 )
		{
			txt_time.text = string.Format("Time:{0:0.000}", remain_time);
			txt_time.Commit();
			remain_time -= Time.deltaTime;
		}
		else if( !is_time_up )
		{
			txt_time.text = "Time Up";
			txt_time.Commit();
			time_up.ShowTimeUp( score, coin );

			// Integer division buckets the score: 23456 / 10000 = 2, giving "Score_20000".
			ADBrixManager.Instance.Retention("GameEnd", string.Format("Score_{0}0000", score / 10000));
			is_time_up = true;
		}
	}

	public int GetSeq()
	{
		return seq;
	}

	public bool ValidCombo()
	{
		Debug.Log("last:" + (Time.time - last_delta));
		// Both branches restart the window, so the window measures the gap between consecutive
		// calls.
		if( (Time.time - last_delta ) <= combo_remain_seconds )
		{
			last_delta = Time.time;
			return true;
		}
		else
		{
			last_delta = Time.time;
			return false;
		}
	}

	public void AddCoin( bool isSpecial = false )
	{
		if( !isSpecial )
		{
			coin += 5;
		}
		else
		{
			coin += 50;
		}
	}

	public void BlockClear( int block_count )
	{
		if( ValidCombo() )
		{
			combo += game_data_manager.instance.ComboBonusLevel + 1;
			seq ++;
		}
		else
		{
			combo = 1;
			seq = 1;
		}

		total_block_count += block_count;

		txt_comment.text = string.Format("{0} blocks break!!", total_block_count);
		txt_comment.Commit();

		// For example, 3 blocks at combo 4 add 3 × 4 × 5 = 60 points.
		score += block_count * combo * 5;
	}
}
