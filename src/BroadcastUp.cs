/*
 * Passes the clicked button's name, trimmed by TrimEndN with "Button", to every UISubScreen that
 * Reference.Gets returns.
 */
using UnityEngine;

public class BroadcastUp : MonoBehaviour 
{
	public void OnClickButton(tk2dUIItem button)
	{
		UISubScreen[] subscreens = Reference.Gets<UISubScreen>();
		foreach(UISubScreen subscreen in subscreens)
		{
			subscreen.ButtonClick(button.gameObject.name.TrimEndN("Button"));
		}
	}
}
