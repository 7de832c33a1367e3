/*
 * Shows a message whose localization key and optional format argument are stored before the base
 * Show runs, so that _InitScreen can force them into the header text.
 */
using UnityEngine;

public class MessageSubScreen : UISubScreen
{
    private string _text;
    private object _args;


    public void Show(string text, object args = null)
    {
        // Hiding first lets a new message replace one already on screen and rerun init.
        if (isShow)
        {
            Hide();
        }

        _text = text;
        _args = args;
        Show();
    }


    protected override void _OnButtonClick(string id)
    {
        switch (id)
        {
            case "Cancel": case "CancelUp": case "Close":
                Hide();
                break;
        }
    }


    protected override void _InitScreen()
    {
        if (_args == null)
        {
            _screenHead.GetComponent<TextMeshLocalization>().Force(_text);
        }
        else
        {
            _screenHead.GetComponent<TextMeshLocalization>().Force(_text, _args);
        }
    }


    public string textId { get { return _text; } }
}
