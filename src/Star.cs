/*
 * Runs a collectible star's visuals and handoffs. STAND stars pulse and may hide inside a
 * QBlockEnemy, while MOVE stars keep emitting short-lived colored pixels every SPAWN_TIME.
 * OnPreDestroy and OnAnimTo are the receivers for the messages broadcast by a following SnapEnemy.
 * Each spawns or reuses a StarGet, setting its type before InitTarget because InitTarget relies on
 * the sprite chosen by the type.
 */
using System;
using System.Linq;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using Random = UnityEngine.Random;

//<summary>Звезда</summary>
public class Star : MonoBehaviourExtension
{
    private GameObject _anim;

    public enum StarType
    {
        STAND,
        MOVE
    }

    public GameObject pixel8;
    public GameObject scoreGet;
    public StarType type;
    private float SPAWN_TIME = 0.03f;

    protected Transform enemyContainer;

    private void OnAwake()
    {
        enemyContainer = RefGameObject.GetRef("Enemy").transform;
        switch (type)
        {
            case StarType.STAND:
                tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
                HOTween.To(sprite, 0.5f, new TweenParms().Prop("scale", Vector3.one*1.1f).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine));
                break;
            case StarType.MOVE:
                Invoke(_PixelSpawn, SPAWN_TIME);
                break;
        }

        Transform back = transform.Find("Back");
        if (back != null)
        {
            tk2dBaseSprite spriteBack = back.GetComponent<tk2dBaseSprite>();

            switch (type)
            {
                case StarType.STAND:
                    // The optional Back child grows and fades. STAND restarts it from the start,
                    // while MOVE plays it back and forth.
                    HOTween.To(spriteBack, 1f, new TweenParms().Prop("scale", Vector3.one*1.8f).Prop("color", spriteBack.color.ZeroA()).Loops(-1, LoopType.Restart).Ease(EaseType.EaseInOutSine));
                    break;
                case StarType.MOVE:
                    HOTween.To(spriteBack, 0.8f, new TweenParms().Prop("scale", Vector3.one * 1.8f).Prop("color", spriteBack.color.ZeroA()).Loops(-1, LoopType.Yoyo).Ease(EaseType.EaseInOutSine));
                    break;
            }
        }
    }

    private void OnStart()
    {
        switch (type)
        {
            case StarType.STAND:
                Enemy[] blocks = Enemy.enemyInsts.Where(p => p is QBlockEnemy && (p as QBlockEnemy).type == QBlockEnemy.Type.STAR).ToArray();
                // If a STAR-type block exists, the star is always packed into one of them.
                // Otherwise, a random draw above 0.5 tries RANDOM-type blocks instead, and with no
                // blocks the star stays in place.
                if (ClassExtension.NextFloat(Labels.randomUnit) > 0.5f || blocks.Length > 0)
                {
                    if (blocks.Length == 0)
                        blocks =
                            Enemy.enemyInsts.Where(p => p is QBlockEnemy && (p as QBlockEnemy).type == QBlockEnemy.Type.RANDOM).ToArray();

                    if (blocks.Length > 0)
                        (blocks[Random.Range(0, blocks.Length)] as QBlockEnemy).PackStarToInside(this);
                }
                break;
        }
    }

    private void _PixelSpawn()
    {
        const float offset = 40;
        // alpha lies between 0.5 and 1 and sets both the green channel and the lifetime. For
        // example, 0.8 gives color (1, 0.8, 0) and a 0.4 s drift and shrink.
        float alpha = Random.value*0.5f + 0.5f;

        Transform pixel = Ref.pool.Spawn(pixel8.transform);
        // Integer Random.Range excludes its maximum, so the offset runs from -40 to 39 on each
        // axis.
        pixel.position = transform.position + new Vector3(Random.Range(-40, 40), Random.Range(-40, 40), 0);
        tk2dBaseSprite sprite = pixel.GetComponent<tk2dBaseSprite>();
        sprite.color = new Color(1, alpha, 0, 1);
        sprite.scale = Vector3.one*1.5f;
        sprite.SortingOrder = 25;

        HOTween.To(pixel, alpha * 0.5f, new TweenParms().Prop("localPosition", pixel.localPosition + new Vector3(Random.Range(-offset, offset), Random.Range(-offset, offset), 0)).AutoKill().Ease(EaseType.Linear));
        HOTween.To(sprite, alpha * 0.5f, new TweenParms().Prop("scale", Vector3.zero).AutoKill().OnComplete(x =>
                                        {
                                            // The pixel transform is passed as a tween parameter,
                                            // so each callback returns its own pixel to the pool.
                                            Ref.pool.Despawn(x.parms[0] as Transform);
                                        }, pixel).Ease(EaseType.EaseInQuint));

        Invoke(_PixelSpawn, SPAWN_TIME);
    }

    public void OnPreDestroy()
    {
        // Records the star by its type's numeric value, then launches a StarGet toward the score
        // display with the burst rings enabled.
        Ref.level.SetStar((int) type, true);

        GameObject get = Instantiate(scoreGet) as GameObject;
        Transform getTransform = get.transform;
        getTransform.position = transform.position;
        StarGet starGet = get.GetComponent<StarGet>();
        starGet.type = type;
        starGet.InitTarget(Reference.Get<GameScreen>().scoreTranform, true);

        Ref.sound.PlaySfx("GetStar");

        if (_anim != null)
            Destroy(_anim);
    }

    public void OnAnimTo(Transform target)
    {
        // Reuses one flying StarGet across retargets, so repeated calls only redirect it.
        // OnPreDestroy destroys it.
        if (_anim == null)
        {
            _anim = Instantiate(scoreGet) as GameObject;
            Transform animTrans = _anim.transform;
            animTrans.position = transform.position;
        }

        StarGet starGet = _anim.GetComponent<StarGet>();
        starGet.type = type;
        starGet.InitTarget(target, false);
    }
}
