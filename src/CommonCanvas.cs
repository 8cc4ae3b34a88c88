/*
 * Keeps a canvas alive across scene loads, pointing it at each newly loaded scene's main camera,
 * and hides every object in walls unless running on iPad.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using KoganeUnityLib;

public class CommonCanvas : MonoBehaviour
{
    public GameObject[] walls;

    void Awake()
    {
        // シーン遷移時に削除しない
        DontDestroyOnLoad(this);

        var canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera.main;

        // シーンが切り替わった時
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            // カメラ
            canvas.worldCamera = Camera.main;
        };


        if(!GameManager.iPad) walls.ForEach(n => n.SetActive(false));
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
