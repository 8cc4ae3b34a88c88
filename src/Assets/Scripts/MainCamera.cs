/*
 * Scales the orthographic camera size on Awake by target aspect over screen aspect, unless
 * GameManager.iPad is set.
 */
using UnityEngine;

public class MainCamera : MonoBehaviour
{
    void Awake()
    {
        if (GameManager.iPad) return;

        var camera = GetComponent<Camera>();

        const float target = 0.5633803f;

        //アプリの解像度
        var nowAspect = (float)Screen.width / Screen.height;

        //今のaspectと目的のaspect比
        float ratio = nowAspect / target;

        //目的のorthographicSize
        var size = camera.orthographicSize;

        //補正値
        var correction = 1f / ratio;

        // Example: ratio 2 gives correction 0.5, halving the size.
        camera.orthographicSize = size * correction;
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
