/*
 * Sets up a background canvas at startup so it renders through the main camera, scales against the
 * current screen size and draws first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonBg : MonoBehaviour
{
	private Canvas canvas;
    private CanvasScaler canvasScaler;

	private void Awake()
	{
		canvas = GetComponent<Canvas>();
        canvasScaler = GetComponent<CanvasScaler>();
		canvas.worldCamera = Camera.main;
        canvasScaler.referenceResolution = new Vector2(Screen.width, Screen.height);
		canvas.sortingOrder = 0;
	}

	void Start () {
		
	}

	void Update () {
		
	}
}
