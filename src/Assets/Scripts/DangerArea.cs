/*
 * Shows the danger warning by setting its CanvasGroup alpha to 1 while any row sits below
 * StageController.limitRowPosY and to 0 otherwise, checked every frame during play.
 */
using UnityEngine;

// ピンチの行があるときに警告を出す
public class DangerArea : MonoBehaviour
{
    public static DangerArea Instance;

    CanvasGroup canvasGroup;

    void Awake()
    {
        Instance = this;
        canvasGroup = GetComponent<CanvasGroup>();
        Hide();
    }

    void Update()
    {
        var stage = StageController.Instance;
        // Before the start, after game over and while paused, the alpha is left as it was.
        if (!stage.start || stage.gameOver || stage.pause) return;

        var pinch = stage.rowList.Exists(n => n.transform.position.y < StageController.limitRowPosY);
        canvasGroup.alpha = pinch ? 1f : 0f;
    }

    public void Hide()
    {
        canvasGroup.alpha = 0f;
    }
}
