/*
 * Close button asks the parent object to run _StartHide for this object.
 */
using UnityEngine;

public class AchievementVisual : MonoBehaviour 
{
	
	public void OnCloseButtonClick(tk2dUIItem button)
	{
		if (transform.parent != null)
		{
			transform.parent.SendMessage("_StartHide", gameObject);
		}
	}
	
}
