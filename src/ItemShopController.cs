/*
 * Shows a child named Click as a pressed highlight while a tk2d UI item is held down, and hides it
 * on release. Clicks are handed to the parent's BroadcastUp component.
 */
using UnityEngine;

public class ItemShopController : MonoBehaviour
{
    private GameObject _goClick;

    void Awake()
    {
        _goClick = transform.FindChild("Click").gameObject;
    }
    
    public void OnDown(tk2dUIItem item)
    {
        _goClick.SetActive(true);
    }


    public void OnUp(tk2dUIItem item)
    {
        _goClick.SetActive(false);
    }


    public void OnClick(tk2dUIItem item)
    {
        transform.parent.GetComponent<BroadcastUp>().OnClickButton(item);
    }
}
