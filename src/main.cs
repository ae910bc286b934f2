/*
 * Runs a match-three board: a width by height grid of block_logic objects kept in one flat list,
 * row by row, with cleared blocks moved to the highest rows. Each frame after the data manager is
 * ready, a click selects a block, swipe handlers swap it with a neighbour, CheckBlocks tests
 * queued blocks for runs and DestroyBlocks clears what they found. willCheckBlocks and
 * willDestoryBlocks pass work between these steps and across frames. Blocks still moving are
 * deferred, and a swap that makes no run is reverted. Cleared blocks are recycled rather than
 * destroyed: they get a new sprite and a row above their column.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class main : MonoBehaviour {

    /// <summary>
    /// Prefab cloned for every cell by InitBlocks.
    /// </summary>
    public block_logic block;
    public AudioSource clear_audio;
    public AudioSource swap_audio;
    public tk2dUIItem back_to_main_btn;
    public int width = 8;
    public int height = 10;
    public int block_size = 7;
    public Camera gameCam;
    /// <summary>
    /// The pair from the last player swap; CheckBlocks uses them to decide whether to revert the
    /// swap, then clears them.
    /// </summary>
    block_logic swap1;
    block_logic swap2;
    public Score score;
    public tk2dSprite bg;
    public tk2dSprite coin_ui;
    bool isStart = false;
    /// <summary>
    /// Flat board with index row * width + col. A block's slot must agree with its own position,
    /// which SwapBlock and SetPosition keep in step.
    /// </summary>
    List<block_logic> blocks = new List<block_logic>();
    /// <summary>
    /// Blocks found in runs. It may hold duplicates until DestroyBlocks removes them, and it keeps
    /// burning blocks for the next frame.
    /// </summary>
    List<block_logic> willDestoryBlocks = new List<block_logic>();
    /// <summary>
    /// Blocks to test for runs on the next CheckBlocks; those still moving carry over.
    /// </summary>
    List<block_logic> willCheckBlocks = new List<block_logic>();

    /// <summary>
    /// Block selected by a click; swipes act on it and then release it.
    /// </summary>
    block_logic last_hit = null;

	void Start () {
        // Resets the time scale, which the pause dialog sets to 0, so a scene entered while paused
        // still runs.
        Time.timeScale = 1.0f;
        // Clones the assigned audio sources so this scene plays its own instances.
        clear_audio = (AudioSource)Instantiate(clear_audio);
        swap_audio = (AudioSource)Instantiate(swap_audio);
        back_to_main_btn.OnClick += BackToMain;

        ADBrixManager.Instance.Retention("GameStart");
        // The Android plugin call only runs on a device build.
        if (Application.platform == RuntimePlatform.Android &&  ! Application.isEditor) {
            DirectTapPluginAndroid.Icon.Dismiss();
        }

	}

    void Update() {
        // Nothing runs until the data manager has loaded, because the board is built on the first
        // frame after that.
        if (game_data_manager.instance.IsInit() == false) {
            return;
        }
        if (isStart == false) {
            InitBlocks();
            MobileMediation.Instance.Login(); 
            isStart = true;
        }
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.LoadLevel("menu_scene");
        }
        // Once the game has ended, input and board updates stop.
        if (score.IsGameEnd()) { return; }
        if (Input.GetButtonDown("Fire1")&& !score.IsGameEnd()) {
            Ray ray = gameCam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit))
            {
                // Finds the clicked block by comparing each block's collider transform with the
                // hit transform.
                foreach (block_logic b in blocks)
                {
                    if (b.ColliderTransform == hit.transform)
                    {
                        HitOne(b);
                    }
                }
            }
        }

        // Checking comes before destroying, so runs found this frame are cleared in the same
        // frame.
        CheckBlocks();
        DestroyBlocks();
        Color c1 = new Color(0.19f, 0.30f, 0.47f, 0.1f);
        Color c2 = new Color(0.39f, 0.13f, 0.13f, 1.0f);
        // Background moves toward the second colour as GetSeq rises. Lerp clamps its factor, so
        // from GetSeq 34 (34 × 0.03 > 1) it stays fully the second colour.
        bg.color = Color.Lerp(c1, c2, score.GetSeq() * 0.03f);
    }

    void BackToMain() {
        ADBrixManager.Instance.Retention("GoMenu", "shop");
        Application.LoadLevel("menu_scene");
    }

    /// <summary>
    /// Every block is queued for checking, so runs in the starting layout are cleared in the first
    /// frames.
    /// </summary>
    void InitBlocks() {
        for (int i = 0; i < height; i++) {
            for (int j = 0; j < width; j++) {
                block_logic inst = (block_logic)Instantiate(block, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
                inst.SetBlockSize(block_size, width, height);
                inst.InitSprite();
                inst.SetPosition(j, i, false); 
                blocks.Add(inst);
                willCheckBlocks.Add(inst);
            }
        }
    }

    block_logic GetBlock(int col, int row) {
        int idx = GetBlockIdx(col, row);
        if (idx == -1) { return null; }
        return blocks[idx];
    }

    /// <summary>
    /// Returns -1 outside the board. Example: width 8, col 2, row 3 gives index 26.
    /// </summary>
    int GetBlockIdx(int col, int row) {
        if (col < 0) { return -1; }
        if (row < 0) { return -1; }
        if (col >= width) { return -1; }
        if (row >= height) { return -1; }
        return row * width + col;
    }

    /// <summary>
    /// Swaps list slots only; callers move the blocks' visual positions themselves.
    /// </summary>
    void SwapBlock(int col1, int row1, int col2, int row2) {
        int idx1 = GetBlockIdx(col1, row1);
        int idx2 = GetBlockIdx(col2, row2);
        if (idx1 == -1 || idx2 == -1) { return; }
        block_logic tmp = blocks[idx1];
        blocks[idx1] = blocks[idx2];
        blocks[idx2] = tmp;
    }

    /// <summary>
    /// Deduplicates the queue, tests each settled block and defers moving ones. If either swapped
    /// block was tested and no run formed around either of them, the pair is swapped back with a
    /// shake. The revert is not queued for checking, so it can't trigger another revert.
    /// </summary>
    void CheckBlocks() {
        if (willCheckBlocks.Count == 0) { return; }
        willCheckBlocks = willCheckBlocks.Distinct().ToList();
        List<block_logic> newWillCheck = new List<block_logic>();
        bool isSwapPossible = false;
        bool isSwap = false;
        foreach (block_logic b in willCheckBlocks) {
            if (b.GetStatus() == block_logic.Block_status.Moving) {
                newWillCheck.Add(b);
            } else {
                bool result = HitAroundBlock(b);
                if (b == swap1 || b == swap2) {
                    isSwap = true;
                    if (result) {
                        isSwapPossible = true;
                    }
                }
            }
        }
        if (isSwap && swap1 != null) {
            if (!isSwapPossible) {
                Swap(swap1, swap2, true);
            } 
            swap1 = null;
            swap2 = null;
        }
        willCheckBlocks = newWillCheck;

    }

    /// <summary>
    /// Burning blocks widen the set first: each marks itself and its 3×3 neighbourhood, clipped at
    /// the edges, for burning destruction. Score is credited for the whole deduplicated set, random
    /// and burning blocks included. Normal blocks are then bubbled to the top of their column.
    /// Burning ones stay in place and become the whole queue for the next frame, and random blocks
    /// are left untouched.
    /// </summary>
    void DestroyBlocks() {
        if (willDestoryBlocks.Count == 0) { return; }
        List<block_logic> willDestoryBlocksEx = new List<block_logic>();
        List<block_logic> willDestoryList = new List<block_logic>();
        Dictionary<int, int> destoryDepth = new Dictionary<int, int>();
        willDestoryBlocks = willDestoryBlocks.Distinct().ToList();
        // burnning before
        foreach (block_logic b in willDestoryBlocks) {
            if (b.GetBlockType() == block_logic.Block_type.Burning) {
                b.SetBurningDestroy();
                Vector2 vec = b.GetPosition();
                int x = (int)vec.x;
                int y = (int)vec.y;
                for (int i = x-1; i <= x + 1; i++) {
                    for (int j = y-1; j <= y + 1; j++) {
                        block_logic b_ = GetBlock(i, j);
                        if (b_ != null) {
                            if (b_.GetBlockType() != block_logic.Block_type.Burning) {
                                b_.SetBurningDestroy();
                            }
                            willDestoryBlocksEx.Add(b_);
                        }
                    }

                }
            }
        }
        willDestoryBlocks.AddRange(willDestoryBlocksEx);

        willDestoryBlocks = willDestoryBlocks.Distinct().ToList();
        score.BlockClear(willDestoryBlocks.Count);
        foreach (block_logic b in willDestoryBlocks) {
            if (b.GetBlockType() == block_logic.Block_type.Burning) {
                willDestoryList.Add(b);
                continue;
            }
            if (b.GetBlockType() == block_logic.Block_type.RandomBlock) { continue; }
            b.DestroyEffect();
            DestroyBlock(b);
        }


        // Second pass after every column has been shifted: destoryDepth counts cleared blocks per
        // column so each one gets its own row above the board. Example with height 10: two blocks
        // cleared in column 3 get rows 10 and 11.
        foreach (block_logic b in willDestoryBlocks) {

            if (!willDestoryList.Contains(b)) {
                if (b.GetBlockType() == block_logic.Block_type.RandomBlock) { continue; }
                Vector2 vec = b.GetPosition();
                int x = (int)vec.x;
                if (destoryDepth.ContainsKey(x)) {
                    destoryDepth[x]++;
                } else {
                    destoryDepth[x] = 1;
                }

                // Coin blocks credit the score and animate toward the coin display before their
                // sprite is reset.
                if (b.IsCoin()) {
                    score.AddCoin(b.IsSpecialCoin());
                    b.CoinAnim(coin_ui.transform.position);
                }
                b.InitSprite();
                willCheckBlocks.Add(b);
                b.Destroy(x, height + destoryDepth[x] - 1);
            }
            
        }

        // Re-applies every slot position to its block, so visuals match the list after the shifts.
        if (willDestoryBlocks.Count > 0) {
            clear_audio.Play();
            for (int i = 0; i < height; i++) {
                for (int j = 0; j < width; j++) {
                    block_logic block = GetBlock(j, i);
                    block.SetPosition(j, i, false);
                }
            }
        }
        willDestoryBlocks = willDestoryList.Distinct().ToList();

            
        
    }

    /// <summary>
    /// Bubbles the block from row y to the top row. Each step swaps it with the block above in the
    /// list and moves both, so the column above it drops by one. Both blocks are queued for
    /// checking at each step.
    /// </summary>
    void DestroyBlock(block_logic block) {
        Vector2 pos = block.GetPosition();
        int x = (int)pos.x;
        int y = (int)pos.y;
        for (int i = y; i < height - 1; i++) {
            block_logic to = GetBlock(x, i);
            block_logic from = GetBlock(x, i + 1);
            from.SetPosition(x, i, true);
            to.SetPosition(x, i + 1, true);
            SwapBlock(x, i, x, i + 1);
            willCheckBlocks.Add(to);
            willCheckBlocks.Add(from);
        }

    }

    /// <summary>
    /// Counts the block plus same-id neighbours in straight runs in four directions, stopping at
    /// the first different id or random block. A count of 3 in a direction queues that direction's
    /// neighbours. The block itself is queued at 3, but at 4 or more it turns burning and stays. A
    /// count of 5, or counts summing to 6 or more, also makes it a random block. Example: an L of 3
    /// across and 3 down sums to 6, so the corner is queued and turned random. Returns whether any
    /// neighbour was queued.
    /// </summary>
    public bool HitAroundBlock(block_logic block) {
        Vector2 pos = block.GetPosition();
        int x = (int)pos.x;
        int y = (int)pos.y;
        int curId = block.GetId();

        int xCount = 1;
        int yCount = 1;

        List<block_logic> xList = new List<block_logic>();
        List<block_logic> yList = new List<block_logic>();

        for (int i = x - 1; i >= 0; i--) {
            block_logic b = GetBlock(i, y);
            if (b != null && b.GetId() == curId && b.GetBlockType() != block_logic.Block_type.RandomBlock) {
                xList.Add(b);
                xCount++;
            } else {
                break;
            }
        }
        for (int i = x + 1; i < width; i++) {
            block_logic b = GetBlock(i, y);
            if (b != null && b.GetId() == curId && b.GetBlockType() != block_logic.Block_type.RandomBlock) {
                xList.Add(b);
                xCount++;
            } else {
                break;
            }
        }

        for (int i = y - 1; i >= 0; i--) {
            block_logic b = GetBlock(x, i);
            if (b != null && b.GetId() == curId && b.GetBlockType() != block_logic.Block_type.RandomBlock) {
                yList.Add(b);
                yCount++;
            } else {
                break;
            }
        }
        for (int i = y + 1; i < height; i++) {
            block_logic b = GetBlock(x, i);
            if (b != null && b.GetId() == curId && b.GetBlockType() != block_logic.Block_type.RandomBlock) {
                yList.Add(b);
                yCount++;
            } else {
                break;
            }
        }

        bool result = false;

        if (yCount >= 3)
        {
            foreach (block_logic b in yList)
            {
                willDestoryBlocks.Add(b);
                result = true;
            }
        }
        if (xCount >= 3)
        {
            foreach (block_logic b in xList) {
                willDestoryBlocks.Add(b);
                result = true;
            }
        }


        if (yCount >= 3 || xCount >= 3) {
            if (yCount >= 4 || xCount >= 4) {
                block.SetBurning();
            } else {
                willDestoryBlocks.Add(block);
            }
        }
        if (yCount >= 5 || xCount >= 5 || xCount + yCount >= 6) {
            block.SetRandomBlock();
        }
        return result;
    }

    /// <summary>
    /// Swaps the selected block with its left neighbour when one exists, and releases the selection
    /// either way. The right, up (row + 1) and down (row - 1) handlers below do the same.
    /// </summary>
    void OnSwipeLeft() {
        if (last_hit != null) {
            Vector2 pos = last_hit.GetPosition();
            block_logic swap_block = GetBlock((int)pos.x - 1, (int)pos.y);
            if (swap_block != null) {
                Swap(last_hit, swap_block);
            }
            LastHitRelease();
        }
    }

    void OnSwipeRight() {
        if (last_hit != null) {
            Vector2 pos = last_hit.GetPosition();
            block_logic swap_block = GetBlock((int)pos.x + 1, (int)pos.y);
            if (swap_block != null) {
                Swap(last_hit, swap_block);
            }
            LastHitRelease();
        }
    }

    void OnSwipeUp() {
        if (last_hit != null) {
            Vector2 pos = last_hit.GetPosition();
            block_logic swap_block = GetBlock((int)pos.x, (int)pos.y + 1);
            if (swap_block != null) {
                Swap(last_hit, swap_block);
            }
            LastHitRelease();
        }
    }

    void OnSwipeDown() {
        if (last_hit != null) {
            Vector2 pos = last_hit.GetPosition();
            block_logic swap_block = GetBlock((int)pos.x, (int)pos.y - 1);
            if (swap_block != null) {
                Swap(last_hit, swap_block);
            }
            LastHitRelease();
        }
    }

    void LastHitRelease() {
        if (last_hit != null) {
            last_hit.HitOff();
            last_hit = null;
        }
    }

    void OnSwipeComplete() {
        LastHitRelease();
    }

    /// <summary>
    /// Fades the sprite out at 0.5 alpha per second, about two seconds from full opacity.
    /// </summary>
    IEnumerator BlockHide(block_logic block) {
        Color color = block.sprite.color;
        while (color.a > 0) {
            color.a -= 0.5f * Time.deltaTime;
            block.sprite.color = color;
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing if either block can't move. A normal swap is recorded and queued for checking;
    /// a revert only shakes the blocks back.
    /// </summary>
    void Swap(block_logic block1, block_logic block2, bool isRevert = false) {
        if (!block1.CanMove() || !block2.CanMove()) { return; }
        swap_audio.Play();
        Vector2 pos1 = block1.GetPosition();
        Vector2 pos2 = block2.GetPosition();
        if (!isRevert) {
            block1.SetPosition((int)pos2.x, (int)pos2.y, false);
            block2.SetPosition((int)pos1.x, (int)pos1.y, false);
        } else {
            block1.ShakeAndSetPosition((int)pos2.x, (int)pos2.y);
            block2.ShakeAndSetPosition((int)pos1.x, (int)pos1.y);
        }
        SwapBlock((int)pos2.x, (int)pos2.y, (int)pos1.x, (int)pos1.y);
        if (!isRevert) {
            swap1 = block1;
            swap2 = block2;
            willCheckBlocks.Add(block1);
            willCheckBlocks.Add(block2);
        }
    }

    /// <summary>
    /// Tapping a random block queues it and every block sharing its id, then makes it normal. A tap
    /// selects the block only when no block is selected yet.
    /// </summary>
    void HitOne(block_logic block) {
        if (block.GetBlockType() == block_logic.Block_type.RandomBlock) {
            willDestoryBlocks.Add(block);
            block.SetNormal();
            int id = block.GetId();
            foreach (block_logic b in blocks) {
                if (b.GetId() == id) {
                    willDestoryBlocks.Add(b);
                }
            }
        }
        if (last_hit == null) {
            block.Hit();
            last_hit = block;
        }
    }
}
