/*
 * Shows a tooltip object while the pointer is over this UI element and hides it on exit; enabling
 * the component hides it again, so it starts hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] 
    private GameObject tooltipPopup;

 

    private void OnEnable()
    {
        tooltipPopup.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData _ptrEventData)
    {
        tooltipPopup.SetActive(true);
    }

    public void OnPointerExit(PointerEventData _ptrEventData)
    {
        tooltipPopup.SetActive(false);
    }
}
