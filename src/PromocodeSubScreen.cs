/*
 * Lets the player type a code on a keypad of letter and arrow buttons, and echoes the entry with a
 * blinking underscore cursor. Each key press or blink redraws the text and compares the entry with
 * a fixed code. On a match, if no code has been used yet, the screen closes, the code is marked as
 * used, crystals are added and a confirmation message is shown.
 */
using UnityEngine;

public class PromocodeSubScreen : UISubScreen
{
    private TextMesh _textMeshEnter;
    private string _enter;
    private bool _isLine;

    private string PROMO_CODE = "AC↑→ABC→";
    private int CRYSTAL_EARN = 20;


    protected override void _Show()
    {
        _textMeshEnter = _screenForm.FindChild("Buttons/Container/Enter").GetComponent<TextMesh>();
        _enter = string.Empty;
        _Refresh();

        // Starts the blink loop: _RefreshLine reschedules itself every 0.8 seconds while the
        // screen is shown, and _Hide cancels it.
        Invoke(_RefreshLine, 0.8f);
    }


    protected override void _Hide()
    {
        CancelInvoke();
    }


    protected override void _OnButtonClick(string id)
    {
        switch (id)
        {
            case "A":
                _AddSym("A");
                break;

            case "B":
                _AddSym("B");
                break;

            case "C":
                _AddSym("C");
                break;

            case "Up":
                _AddSym("↑");
                break;

            case "Left":
                _AddSym("←");
                break;

            case "Right":
                _AddSym("→");
                break;


            case "Cancel": case "Cancel3":
                Hide();
                break;
        }
    }


    private void _RefreshLine()
    {
        if (isShow)
        {
            _isLine = !_isLine;
            _Refresh();

            Invoke(_RefreshLine, 0.8f);
        }
    }


    private void _AddSym(string sym)
    {
        // The entry is capped at eight symbols and extra presses are ignored; reopening the screen
        // clears it, because _Show resets the entry.
        if (_enter.Length < 8)
        {
            _enter += sym;
            _Refresh();
        }
    }


    private void _Refresh()
    {
        _textMeshEnter.text = _enter + (_isLine ? "_" : string.Empty);

        if (PROMO_CODE == _enter && !Ref.storage.isUseCode)
        {
            Hide();
            Ref.storage.isUseCode = true;
            Ref.storage.coin += CRYSTAL_EARN;
            Reference.Get<MessageSubScreen>().Show("promoCode0_Ok", CRYSTAL_EARN);
        }
    }
}
