/*
 * Shows or hides a panel through its CanvasGroup and records the result in showing; subclasses may
 * override both.
 */
using UnityEngine;

public class BaseUI : MonoBehaviour {
    
    public CanvasGroup canvasGroup;

    public bool showing { get; private set; } = false;

    public virtual void Show () {
        canvasGroup.alpha = 1f;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        showing = true;
    }

    public virtual void Hide () {
        canvasGroup.alpha = 0f;
        // Clicks then pass through to whatever lies behind.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        showing = false;
    }
}
