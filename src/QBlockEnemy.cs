/*
 * An enemy that keeps opening and closing on random timers. While open, a touch on it costs the
 * player and a line cut across it is punished. While closed, a tap destroys it and grants a bonus.
 * OnStart starts the idle tweens and schedules _CloseOrOpen, which calls Close or Open and then
 * schedules itself again. _isOpenImm flips as soon as an animation starts, and _isOpen flips only
 * when the 0.9 s animation ends, so input checks see the new state only after it finishes. _Tap
 * sets _isDestroy, which stops all later open and close work, picks a bonus in _GetBonus and
 * removes the object after 2 s.
 */
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class QBlockEnemy : Enemy {
    public enum Type {
        RANDOM,
        DESTROY,
        UNIT,
        STAR
    }
    public GameObject[] units;
    public Type type;
    /// <summary>
    /// Offset used for the closed or open corner position of the blocks and for the diagonal score
    /// popups.
    /// </summary>
    float _elementSize = 20;
    tk2dClippedSprite[] _blocks;
    tk2dSprite _blockCenter;
    tk2dSprite[] _qBlocks;
    tk2dSprite _touchCircle;
    /// <summary>
    /// True once an open animation has finished; Close sets it false only after its animation ends.
    /// </summary>
    bool _isOpen = true;
    /// <summary>
    /// Follows the direction of the animation that was started last, so it can differ from _isOpen
    /// while blocks are moving.
    /// </summary>
    bool _isOpenImm = true;
    /// <summary>
    /// Set only in _Tap and never cleared; once set it blocks Close, Open, ForceClose's reset,
    /// cut-line handling and OnDie.
    /// </summary>
    bool _isDestroy;
    Star _starInside;

    protected override void OnAwake() {
        base.OnAwake();
        // Each child of "Blocks" is a wrapper whose first child holds the clipped sprite:
        // _AnimRotate wiggles the wrapper, and _FullRotateAnim spins "Blocks" itself.
        _blocks = transform.FindChild("Blocks").GetChilds().Select(p => p.GetChild(0).GetComponent<tk2dClippedSprite>()).ToArray();
        _blockCenter = transform.FindChild("BlockCenter").GetComponent<tk2dSprite>();
        _qBlocks = transform.FindChild("Qblocks").GetChilds().Select(p => p.GetComponent<tk2dSprite>()).ToArray();
        _touchCircle = transform.FindChild("TouchCircle").GetComponent<tk2dSprite>();
    }

    protected override void OnStart() {
        base.OnStart();
        _AnimRotate();
        _AnimComplete();
        // The first toggle waits 1.5 to 3.0 s, because a random 0 to 1 s is added to the close
        // time.
        Invoke("_CloseOrOpen", _GetCloseTime() + Random.value);
        GapInvoke(() => transform.position = _SnapPoint(transform.position));
    }

    public void ForceClose() {
        if (!_isDestroy) {
            HOTween.Kill(_blockCenter);
            _blockCenter.scale = Vector3.zero;
            foreach (tk2dClippedSprite block in _blocks) {
                // Puts each block straight into the pose a sign 1 _AnimBlock tween ends in, (20,
                // -20) with a zero-width clip, with no animation.
                block.transform.localPosition = new Vector3(_elementSize, -_elementSize);
                block.ClipRect = new Rect(0, 0, 0, 0);
            }
            _isOpen = false;
            _isOpenImm = false;
        }
        // The timer is cancelled even on a destroyed block, so after this call the block never
        // toggles again.
        CancelInvoke("_CloseOrOpen");
    }

    /// <summary>
    /// When it is open, this closes it and waits 4.9 to 5.4 s. When it is closed, this opens it and
    /// waits 1.5 to 2.0 s. The block therefore spends most of its time closed.
    /// </summary>
    void _CloseOrOpen() {
        if (_isOpen) {
            Close();
            Invoke("_CloseOrOpen", _GetOpenTime());
        }
        else {
            Open();
            Invoke("_CloseOrOpen", _GetCloseTime());
        }
    }
    float _GetCloseTime() {
        return Random.value * 0.5f + 1.5f;
    }
    float _GetOpenTime() {
        return Random.value * 0.5f + 4.9f;
    }

    protected override void OnTouchCutLine(int fingerId, Collider coll) {
        // A cut only counts while the block is fully open and not yet destroyed.
        if (!_isDestroy && _isOpen) {
            OnTouchSharpLine(fingerId, coll);
            _FullRotateAnim();
        }
    }

    void _Tap() {
        // _Tap runs only when _isOpen is false, so a true _isOpenImm means an open animation is
        // running, and this reverses it. It must come before _isDestroy is set, because Close does
        // nothing after that.
        if (_isOpenImm) {
            Close();
        }
        _isDestroy = true;
        _AnimateDestroyCircle();
        _DestroyAnim();
        _GetBonus();
        // The 2 s delay lets the fade and scatter tweens, 0.7 to 2 s long, play before removal.
        Invoke(() => {
            DieThis();
        }, 2);
        Ref.sound.PlaySfx("QBlockTap", 1);
    }

    void _GetBonus() {
        // A packed star replaces every other bonus, whatever the type.
        if (_starInside == null) {
            if (type == Type.RANDOM || type == Type.STAR) {
                int coinLvl = Ref.storage.getLevelCoin;
                // Weighted pick: a random value in [0, sum) is compared against running weight
                // totals. Example: beyond location 2 with coinLvl 1 the weights are 1,1,1,1,0.5,
                // summing to 4.5. A draw of 4.2 passes 4 and stops at 4.5, so a crystal is given.
                // A zero weight in the last slot is never chosen, because an earlier entry always
                // reaches the draw first.
                var bonuses = new Tuple<float, System.Action>[5];

                bonuses[0] = new Tuple<float, System.Action>(1, _Bonus_Enemy);
                bonuses[1] = new Tuple<float, System.Action>(1, _Bonus_RandomBonus);
                bonuses[2] = new Tuple<float, System.Action>(1, _Bonus_Score);
                bonuses[3] = new Tuple<float, System.Action>(1, _Bonus_Destroy);

                // Every crystal taken raises coinLvl and halves its weight: 1 at level 0, 0.5 at
                // level 1, 0.25 at level 2.
                if (LevelManager.staticCurrentLocation > 2)
                    bonuses[4] = new Tuple<float, System.Action>(1f/Mathf.Pow(2, coinLvl), _Bonus_Crystal);
                else if (coinLvl == 0 && !Ref.level.isCrystalAlreadyGenerate) {
                    // In early locations the first crystal of a level is all but certain when none
                    // has been collected. The flag is set when the weight is assigned, not when
                    // the crystal is chosen.
                    bonuses[4] = new Tuple<float, System.Action>(100000, _Bonus_Crystal);
                    Ref.level.isCrystalAlreadyGenerate = true;
                }
                else
                    bonuses[4] = new Tuple<float, System.Action>(0, _Bonus_Crystal);

                float sum = bonuses.Sum(p => p.Item1);
                float randValue = Random.value * sum;
                float cweight = 0;
                foreach (Tuple<float, System.Action> bonus in bonuses) {
                    cweight += bonus.Item1;
                    if (cweight >= randValue) {
                        bonus.Item2();
                        break;
                    }
                }
            }
            else {
                // The UNIT and DESTROY types always give their own bonus. The RANDOM and STAR
                // types without a packed star use the weighted table above.
                switch (type) {
                case Type.UNIT:
                    _Bonus_Enemy();
                    break;
                case Type.DESTROY:
                    _Bonus_Destroy();
                    break;
                }
            }
        }
        else {
            _Bonus_Star();
        }
    }

    void _Bonus_Score() {
        // Four popups of 75 score each, one at each diagonal corner 20 units away.
        Ref.level.AnimateToScore(transform.position + new Vector3(_elementSize, _elementSize), 75);
        Ref.level.AnimateToScore(transform.position + new Vector3(-_elementSize, _elementSize), 75);
        Ref.level.AnimateToScore(transform.position + new Vector3(_elementSize, -_elementSize), 75);
        Ref.level.AnimateToScore(transform.position + new Vector3(-_elementSize, -_elementSize), 75);
    }

    void _Bonus_Star() {
        if (_starInside != null) {
            // Releases a star stored by PackStarToInside at this block's local position.
            _starInside.transform.localPosition = transform.localPosition;
            _starInside.gameObject.SetActive(true);
        }
    }

    void _Bonus_Enemy() {
        Transform enemyHolder = RefGameObject.GetRef("Enemy").transform;
        // units must be non-empty. The integer Random.Range excludes its upper bound, so any index
        // is valid.
        GameObject prefabUnit = units[Random.Range(0, units.Length)];
        var unit = (Instantiate(prefabUnit) as GameObject).transform;

        unit.parent = enemyHolder;
        unit.position = transform.position;
        unit.localRotation = Quaternion.identity;
    }

    void _Bonus_Crystal() {
        var crystal = Ref.pool.Spawn(Ref.app.crystal.transform, transform.position , Quaternion.identity).GetComponent<tk2dSprite>();
        Ref.level.AnimateObjectToScoreCounter(crystal);
        // Raising the level coin count here lowers the crystal weight on later taps.
        Labels.coin += Labels.QBLOCK_CRYSTALS;
        Ref.storage.getLevelCoin++;
    }

    void _Bonus_RandomBonus() {
        Ref.level.TryAddRandomBonus(transform.position);
    }

    void _Bonus_Destroy() {
        var list = new System.Collections.Generic.List<IntVector2>();
        IntVector2 cell = Ref.gridLevel.GetLocalByGlobal(transform.position);
        // x and y run from -2 to 1, giving a 4x4 area of 16 cells offset toward the negative side.
        // For cell (10,10) that is x and y 8 to 11.
        for (int x = -2; x < 2; x++) {
            for (int y = -2; y < 2; y++) {
                list.Add(new IntVector2(cell.x + x, cell.y + y));
            }
        }
        Ref.level.RemovePixelAndScore(list);
        // Pixels are removed first, then zones are cleaned, then the grid changes are applied.
        Ref.level.RemoveMoreOneZone();
        Ref.gridLevel.Apply();
    }

    void _AnimateDestroyCircle() {
        _touchCircle.gameObject.SetActive(true);
        // Over 0.7 s the touch circle fades out and grows to double size.
        HOTween.To(_touchCircle, 0.7f, new TweenParms().Prop("color", _touchCircle.color.SetA(0)).Ease(EaseType.EaseInCirc).AutoKill(true));
        HOTween.To(_touchCircle, 0.7f, new TweenParms().Prop("scale", Vector3.one * 2).AutoKill(true));
    }

    void _DestroyAnim() {
        float time = 1;
        foreach (tk2dSprite block in _qBlocks) {
            float t1 = time + Random.value;
            // Each piece flies out to four times its local offset and turns by a relative -40 to
            // +40 degrees. It fades over the same 1 to 2 s, which ends within the 2 s before
            // DieThis.
            HOTween.To(block.transform, t1, new TweenParms().Prop("localPosition", block.transform.localPosition * 4).Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, 80*(Random.value-0.5f))), true).Ease(EaseType.EaseOutSine).AutoKill(true));
            HOTween.To(block, t1, new TweenParms().Prop("color", Color.white.SetA(0)).Ease(EaseType.EaseInCirc).AutoKill(true));
        }
    }

    void _AnimRotate() {
        float time = 1;
        foreach (tk2dClippedSprite block in _blocks) {
            Transform t = block.transform.parent;
            // Endless yoyo that rocks each wrapper by a relative 10 degrees, with a random period
            // of 1 to 2 s per block.
            HOTween.To(t, time + Random.value, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, 10)), true).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine).AutoKill(true));
        }
    }

    public void Close() {
        if (!_isDestroy) {
            float time = 0.9f;
            HOTween.Kill(_blockCenter);
            // The center shrinks for 1.2 s, which is longer than the 0.9 s block tweens.
            HOTween.To(_blockCenter, time + 0.3f, new TweenParms().Prop("scale", Vector3.zero).Ease(EaseType.EaseInCirc).AutoKill(true));
            foreach (tk2dClippedSprite block in _blocks) {
                _AnimBlock(block, time, 1);
            }
            Invoke(() => {
                _isOpen = false;
            }, time);
            _isOpenImm = false;
        }
    }

    public void Open() {
        if (!_isDestroy) {
            float time = 0.9f;
            HOTween.Kill(_blockCenter);
            // The center grows back in 0.6 s, and its OnComplete restarts the idle pulse.
            HOTween.To(_blockCenter, time - 0.3f, new TweenParms().Prop("scale", Vector3.one).Ease(EaseType.EaseOutCirc).OnComplete(_AnimComplete).AutoKill(true));
            foreach (tk2dClippedSprite block in _blocks) {
                _AnimBlock(block, time, -1);
            }
            Invoke(() => {
                _isOpen = true;
            }, time + 0f);
            _isOpenImm = true;
        }
    }

    /// <summary>
    /// Hides the star and stores it, so a later tap releases it instead of giving a table bonus.
    /// </summary>
    public void PackStarToInside(Star star) {
        _starInside = star;
        star.gameObject.SetActive(false);
        star.transform.localPosition =  transform.localPosition;
    }

    void _AnimComplete() {
        float time = 1;
        HOTween.Kill(_blockCenter);
        // Endless pulse between the current scale and 0.85. Earlier center tweens are killed
        // first, so only one scale tween runs at a time.
        HOTween.To(_blockCenter, time, new TweenParms().Prop("scale", new Vector3(0.85f, 0.85f)).Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.Yoyo).AutoKill(true));
    }

    void _AnimBlock(tk2dClippedSprite block, float time, int sign) {
        // With sign 1 (closing) the target is (20, -20); with -1 (opening) it is (-20, 20).
        Vector3 pos = new Vector3(_elementSize, -_elementSize) * sign;
        Transform t = block.transform;

        // Killing the running tween lets a reversal start from wherever the block is now.
        HOTween.Kill(t);
        HOTween.To(t, time, new TweenParms().Prop("localPosition", pos).OnUpdate(_UpdateElement, block, sign == 1).Ease(EaseType.EaseInOutSine).AutoKill(true));
    }

    void _UpdateElement(TweenEvent e) {
        tk2dClippedSprite block = (e.parms as object[])[0] as tk2dClippedSprite;
        var isLeft = (bool)(e.parms as object[])[1];
        // When closing, val goes from 0 to 1, so the clip width 1 - val shrinks to 0. When
        // opening, val goes from 1 to 0 and the width grows back. Halfway through, the rect is (0,
        // 0.5, 0.5, 1).
        float val = isLeft ? e.tween.fullElapsed / e.tween.fullDuration : 1 - e.tween.fullElapsed / e.tween.fullDuration;

        block.ClipRect = new Rect(0, val, 1 - val, 1);
    }

    public void OnDown(tk2dUIItem item) {
        // Tells the level to ignore this finger, so pressing the block is not handled as an
        // ordinary level touch.
        Ref.level.IgnoreTouch(item.Touch.fingerId);
    }

    public void OnUp(tk2dUIItem item) {
    }

    public void OnClick(tk2dUIItem item) {
        // Clicks count only during active play and before the block is destroyed. Open: the player
        // is hit and the block spins. Closed: it is destroyed.
        if (!_isDestroy && !Ref.level.isFinishGame && Ref.level.isPlay) {
            if (_isOpen) {
                Ref.level.TryDie();
                Ref.sound.PlaySfx("BreakLine", 1);
                _FullRotateAnim();
            }
            else {
                _Tap();
            }
        }
    }

    void _FullRotateAnim() {
        // Restarts the timer with the long delay while the block is open, so the next toggle, a
        // close, comes 4.9 to 5.4 s after the hit.
        CancelInvoke("_CloseOrOpen");
        Invoke("_CloseOrOpen", _GetOpenTime());

        _blockCenter.color = Color.red;
        foreach (tk2dClippedSprite block in _blocks) {
            block.color = Color.red;
        }

        Transform t = _blocks[0].transform.parent.parent;
        // A relative -360 degree spin of the whole "Blocks" node over 1 s, after which the red
        // tint is reset to white.
        HOTween.To(t, 1, new TweenParms().Prop("localRotation", new Vector3(0, 0, -360), true).OnComplete(_FullRotateEndAnim).Ease(EaseType.EaseInOutSine).AutoKill(true));
    }

    void _FullRotateEndAnim() {
        _blockCenter.color = Color.white;
        foreach (tk2dClippedSprite block in _blocks) {
            block.color = Color.white;
        }
    }

    Vector2 _SnapPoint(Vector2 pos) {
        Vector2 halfPixel = new Vector2(GridLevel.PIXEL_SIZE, GridLevel.PIXEL_SIZE) / 2;

        // Subtracting half a pixel, rounding to a cell and adding the half pixel back centers the
        // position on a cell. In landscape mode the cell is moved one row down in y.
        if (Reference.Get<PortailScreen>().isLandscape)
            return Ref.gridLevel.GetGlobalByLocal(Ref.gridLevel.GetLocalByGlobal(pos - halfPixel) + new IntVector2(0, -1)) + halfPixel;
        else
            return Ref.gridLevel.GetGlobalByLocal(Ref.gridLevel.GetLocalByGlobal(pos - halfPixel)) + halfPixel;
    }

    protected override void OnPixel(GridLevel.GridPixel pixel) {
        // On a missing or armored pixel the block bounces off a border it can snap to; if there is
        // none, it dies.
        if (!pixel.isExists || pixel.isArmor) {
            SideBorder sideBorder = TrySnapToNearPixel();
            if (sideBorder != SideBorder.NONE) {
                rigidbody.velocity = BounceVelocity(sideBorder, rigidbody.velocity);
            }
            else if (!_isDestroy) {
                OnDie();
            }
        }
    }

    protected override void OnDie() {
        // A block destroyed by a tap is already set to be removed by _Tap, so this path does
        // nothing for it. The pixel burst plays only when the block is inside the camera view.
        if (!_isDestroy) {
            if (Ref.levelCamera.view.Contains(transform.position)) {
                Ref.level.AnimateDieEnemy(AppManager.DestroyPixel(_blockCenter), transform.position, score);
            }
            DieThis();
        }
    }

    protected override string GetSound_EnemyDie() {
        // A block destroyed by a tap plays no death sound.
        return _isDestroy? null: "EnemyDie";
    }
}
