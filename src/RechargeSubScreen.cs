/*
 * Offers to recharge the start-time bonus for crystals and shows the current crystal total. While
 * the screen is visible it listens for crystal changes to redraw the counter, and it removes that
 * listener on hide and again on destroy. A purchase deducts the cost, recharges the bonus,
 * refreshes any begin screen and closes; with too few crystals it shows a message instead.
 */
using UnityEngine;

public class RechargeSubScreen : UISubScreen
{
    protected override void _Show()
    {
        Ref.mess.Listen(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
        // Draws the counter right away, because the listener only fires on later changes.
        _OnChangeCrystal(null);
    }


    protected override void _Hide()
    {
        Ref.mess.Remove(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
    }


    protected override void _OnButtonClick(string id)
    {
        switch (id)
        {
            case "Shop":
                Reference.Get<ShopSubScreen>().Show();
                break;

            case "Recharge":
                _Recharge();
                break;

            case "Cancel":
                Hide();
                break;
        }
    }


    private void _Recharge()
    {
        if (Labels.coin >= Labels.ITEM_COST_RECHARGE_BONUS)
        {
            Labels.coin -= Labels.ITEM_COST_RECHARGE_BONUS;
            Ref.startTimeBonus.Recharge();

            BeginSubScreen beginSubScreen = Reference.Get<BeginSubScreen>();
            if (beginSubScreen != null)
            {
                beginSubScreen.RefreshDataBonus();
            }

            Hide();
        }
        else
        {
            Reference.Get<MessageSubScreen>().Show("notEnough");
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Ref.mess != null)
        {
            Ref.mess.Remove(GameEvent.SET_CRYSTAL, _OnChangeCrystal);
        }
    }


    private void _OnChangeCrystal(MessageEvent e)
    {
        Transform transformCounter = _screenForm.FindChild("TotalCrystalCounter/TotalCrystalCounter");
        if (transformCounter != null)
        {
            transformCounter.FindChild("Text").GetComponent<TextMesh>().text = Labels.coinText;

            Bounds boundSprite = Utils.GetSpriteBound(transformCounter);
            // Moves the counter left of x 265 by half its sprite width, so wider totals shift
            // further left; for example, a sprite 60 wide is placed at x 235.
            transformCounter.localPosition = new Vector3(265f - boundSprite.size.x / 2, 0);
        }
    }
}
