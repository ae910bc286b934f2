/*
 * One grid tile. It stores its grid cell and the grid size, moves with iTween to the world
 * position derived from them, and keeps a status and a type. The status is Moving while animating;
 * the type switches the pulsing highlight and picks the destroy effect. InitSprite rolls a coin
 * and a colour id from 0 to 4. Destroy() blackens the tile with id 5, and Destroy(x, y) snaps it
 * to a cell and resets the type.
 */
using UnityEngine;

public class block_logic : MonoBehaviour
{
	public ParticleSystem slice_effect;
	public ParticleSystem burning_effect;
	public ParticleSystem explode_effect;
	public tk2dSprite coin_sprite;
    public tk2dSprite super_coin_sprite;
	public tk2dSprite sprite;
	public tk2dSprite explode_select;
	int block_size;
	int width;
	int height;
	int pos_x;
	int pos_y;

	bool is_coin;
	bool is_special_coin;

	Block_status status;
	Block_type type;
	Transform colliderTransform;

	float delta;

	public bool IsCoin()
	{
		return is_coin;
	}

	public bool IsSpecialCoin()
	{
		return is_special_coin;
	}

	public void InitCoin()
	{
		// The chance is a percentage, because the integer Range gives 0 to 99: CoinBonusLevel 2
		// gives 5 %, and one coin in ten of those is special.
		int chance = 3 + game_data_manager.instance.CoinBonusLevel;
        if( Random.Range( 0, 100 ) < chance )
        {
            int special_roll = Random.Range( 0, 100 );

            if( special_roll < 10 )
            {
                super_coin_sprite.renderer.enabled = true;
				coin_sprite.renderer.enabled = false;
				
				is_coin = true;
                is_special_coin = true;
            }
            else
            {
                coin_sprite.renderer.enabled = true;
				super_coin_sprite.renderer.enabled = false;
                is_coin = true;
                is_special_coin = false;
            }
        }
        else
        {
            coin_sprite.renderer.enabled = false;
			super_coin_sprite.renderer.enabled = false;
			is_coin = false;
			is_special_coin = false;
        }
	}

	public void CoinAnim( Vector3 dest )
	{
        if( IsSpecialCoin() )
		{
			// A clone flies to dest over one second and is destroyed at the end of it; the tile's
			// own coin sprite stays.
			tk2dSprite flying_coin  = (tk2dSprite)Object.Instantiate( super_coin_sprite, super_coin_sprite.transform.position, Quaternion.identity );


            iTween.MoveTo( flying_coin.gameObject, iTween.Hash( "x", dest.x, "y", dest.y, "easetype", "easeInOutCirc", "time", 1f ) );

            Object.Destroy( flying_coin.gameObject, 1.0f );
		}
		else
		{
			tk2dSprite flying_coin  = (tk2dSprite)Object.Instantiate( coin_sprite, coin_sprite.transform.position, Quaternion.identity );
			
			
			iTween.MoveTo( flying_coin.gameObject, iTween.Hash( "x", dest.x, "y", dest.y, "easetype", "easeInOutCirc", "time", 1f ) );
			
			Object.Destroy( flying_coin.gameObject, 1.0f );
		}
	}

	
	// Use this for initialization
	void Start()
	{
			explode_select.renderer.enabled = false;
	}

	public bool CanMove()
	{
		// True for both Normal and Destroy status; false only while Moving.
		if( status != Block_status.Moving )
		{
			return true;
		}

		return false;
	}

	public Block_status GetStatus()
	{
		return status;
	}

	public Block_type GetBlockType()
	{
		return type;
	}

	public Transform ColliderTransform
	{
		get {
			return colliderTransform;
		}
	}

	public void SetNormal()
	{
		type = Block_type.Normal;
		explode_select.renderer.enabled = false;
	}

	public void SetBurning()
	{
		type = Block_type.Burning;
		explode_select.renderer.enabled = true;
	}

	public void SetBurningDestroy()
	{
		type = Block_type.BurningDestroy;
		explode_select.renderer.enabled = true;
	}

	public void SetRandomBlock()
	{
		type = Block_type.RandomBlock;
		explode_select.renderer.enabled = true;
	}

	public void SetBlockSize( int block_size, int width, int height )
	{
		this.block_size = block_size;
		this.width = width;
		this.height = height;
	}
	
	public void ShakeAndSetPosition( int pos_x, int pos_y )
	{
		this.pos_x = pos_x;
		this.pos_y = pos_y;
		status = Block_status.Moving;

		// When the 0.2 s shake ends, iTween messages SetPosition(), which starts the move; status
		// stays Moving until MovementComplete runs after that move.
		iTween.ShakePosition( gameObject, iTween.Hash( "x", 3.0f, "time", 0.2f, "oncomplete", "SetPosition" ) );
	}

	void SetPosition()
	{
		status = Block_status.Moving;
		// For example, with block_size 10 and width 8, x = pos_x × 10 − (40 − 4), so column 0 sits
		// at −36; with height 8, y = pos_y × 10 − 40.
		iTween.MoveTo( gameObject, iTween.Hash( "x", pos_x * block_size - ( width  * block_size * 0.5f - width * 0.5f ), "y", pos_y * block_size - height * block_size * 0.5f, "time", 0.3f, "oncomplete", "MovementComplete" ) );
	}

	public bool IsNoMove( int pos_x, int pos_y )
	{
		Vector3 current = transform.position;
		
		// This compares exact floats against the same formula SetPosition uses, so it only matches
		// a tile that finished its tween or was placed there by Destroy(x, y).
		if( current.x == pos_x * block_size - ( width  * block_size * 0.5f - width * 0.5f ) && 
		   current.y == pos_y * block_size - height * block_size * 0.5f )
		{
			//No more move
			return true;
		}

		return false;
	}

	public void SetPosition( int pos_x, int pos_y, bool no_animation = false )
	{
		this.pos_x = pos_x;
		this.pos_y = pos_y;

		// Only the cell is recorded here; the transform and status stay unchanged.
		if( no_animation )
		{
			return;
		}

		if( IsNoMove( pos_x, pos_y ) )
		{
			return;
		}

		SetPosition();
	}

	public void MovementComplete()
	{
		status = Block_status.Normal;
	}

	public Vector2 GetPosition()
	{
		return new Vector2( pos_x, pos_y );
	}

	public void InitSprite()
	{
		InitCoin();
		// Random.value can be 1, which gives 100, and 100 % 5 = 0, so ids stay 0 to 4. Id 5 is
		// left for destroyed tiles.
		sprite.spriteId = (int)(Random.value * 100.0 ) % 5;
		colliderTransform = sprite.transform;
	}

	public int GetId()
	{
		return sprite.spriteId;
	}

	public enum Block_status
	{
		Normal = 1,
		Destroy = 2,
		Moving = 3,
	}

	public enum Block_type
	{
		Normal = 1,
		Burning = 2,
		BurningDestroy = 3,
		RandomBlock = 4,
	}

	public void Hit()
	{
		var color = sprite.color;
		color.a = 0.5f;
		sprite.color = color;
	}

	public void Hide()
	{
		var color = sprite.color;
		color.a = 0.4f;

		sprite.color = color;
	}

	public void Destroy( int pos_x, int pos_y )
	{
		// This teleports the tile without animation and leaves status unchanged.
		transform.position = new Vector3( 
			pos_x * block_size - ( width  * block_size * 0.5f - width * 0.5f ), 
			pos_y * block_size - height * block_size * 0.5f, 
			0 );

		type = Block_type.Normal;
		explode_select.renderer.enabled = false;
	}

	public void Destroy()
	{
		var color = sprite.color;
		color.a = 1;
		color.r = 0;
		color.g = 0;
		color.b = 0;
		sprite.color = color;
		sprite.spriteId = 5;

		status = Block_status.Destroy;
	}

	public void HitOff()
	{
		var color = sprite.color;
		color.a = 1;
		
		sprite.color = color;
	}

	public void DestroyEffect()
	{
		ParticleSystem effect = null;

		if( GetBlockType() == Block_type.BurningDestroy )
		{
			effect = (ParticleSystem)Object.Instantiate( explode_effect, new Vector3( transform.position.x, transform.position.y, -6 ), Quaternion.identity );
		}
		else
		{
			effect = (ParticleSystem)Object.Instantiate( slice_effect, new Vector3( transform.position.x, transform.position.y, -6 ), Quaternion.identity );
		}


		Color color;
		color = new Color();
		// The particle colour follows the sprite id; any other id, such as 5, keeps new Color(),
		// which is all zeros.
		switch( sprite.spriteId )
		{
		case 0:
			color = new Color( 0.5f, 0.5f, 1f );
			break;
			
		case 1:
			color = new Color( 1f, 0.0f, 1f );
			break;
			
		case 2:
			color = new Color( 1f, 0.5f, 0.5f );
			break;
			
		case 3:
			color = new Color( 0.0f, 1f, 0.0f );
			break;
			
		case 4:
			color = new Color( 1.0f, 1f, 0.0f );
			break;
		}
		
		effect.startColor = color;

		// The effect is removed after 3 seconds; the tile itself is not.
		Object.Destroy( effect.gameObject, 3.0f );
	}

	// Update is called once per frame
	void Update()
	{
		var color = explode_select.color;

		// delta grows by 3 per second, so |sin| pulses with a period of about 1.05 s; it also runs
		// while the highlight is hidden.
		delta += Time.deltaTime * 3;
		color.a = Mathf.Abs( Mathf.Sin( delta / 1.0f ) );

		explode_select.color = color;

		if( GetBlockType() == Block_type.RandomBlock )
		{
			// delta × 5 grows by 15 per second, so a RandomBlock's id, and GetId, change about 15
			// times a second through 0 to 4.
			sprite.spriteId = (int)( delta * 5 ) % 5;
		}
	}
}
