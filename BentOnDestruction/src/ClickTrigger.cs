/*
 * Forwards each pointer click on this object to the assigned ExplosionTrigger's TriggerExplosion,
 * after logging the click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickTrigger : MonoBehaviour, IPointerClickHandler
{
    public ExplosionTrigger explosionManager;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Click Registered");
        explosionManager.TriggerExplosion();
    }
}
