/*
 * Confirmation dialog: Exit quits the application and Cancel closes the dialog.
 */
using UnityEngine;

public class QuitSubScreen : UISubScreen
{
    protected override void _OnButtonClick(string id)
    {
        switch (id)
        {
            case "Exit":
                Application.Quit();
                break;

            case "Cancel":
                Hide();
                break;
        }
    }
}
