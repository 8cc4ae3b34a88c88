// Helpers for building the scenes as the editor would hold them: objects named after the field that
// holds them, blank placeholder sprites, buttons whose onClick calls their handler.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each builder returns what it made, so calls nest, as in
/// Image(...).gameObject.Add&lt;Button&gt;().
/// </summary>
static class Build
{
    public static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        // Every UI object gets a RectTransform at creation, which the cast below depends on;
        // passing false to SetParent keeps x and y local to the parent.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
        return go;
    }

    /// <summary>
    /// World objects get a plain Transform at z 0, and the tag is set only when one is given.
    /// </summary>
    public static GameObject World(string name, float x, float y, string tag = null)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, y, 0);
        if (tag != null) go.tag = tag;
        return go;
    }

    public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();
    /// <summary>
    /// The z scale stays 1; Scale(0, 0) is how builders start an element collapsed, and Host's
    /// visibility check treats that as hidden.
    /// </summary>
    public static T Scale<T>(this T c, float x, float y) where T : Component { c.transform.localScale = new Vector3(x, y, 1); return c; }

    public static Image Image(string name, Transform parent, float x = 0, float y = 0, string sprite = null)
    {
        var image = Go(name, parent, x, y).Add<Image>();
        // With no sprite name given, the sprite takes the object's name.
        image.sprite = Sprite.Blank(sprite ?? name);
        return image;
    }

    public static Text Text(string name, Transform parent, string text = "", float x = 0, float y = 0)
    {
        var t = Go(name, parent, x, y).Add<Text>();
        t.text = text;
        return t;
    }

    /// <summary>A button (image, Button, CommonBtn) whose onClick calls target's handler with arg.</summary>
    public static Button Button(string name, Transform parent, Component target, string handler, string arg = null, float x = 0, float y = 0)
    {
        var button = Image(name, parent, x, y).gameObject.Add<Button>();
        button.gameObject.Add<CommonBtn>();
        // A null target leaves onClick with no listener, for callers that wire their own
        // afterwards.
        if (target != null) button.onClick.AddPersistentListener(target, handler, arg);
        return button;
    }

    public static T Ui<T>(string name, Transform parent) where T : BaseUI
    {
        var go = Go(name, parent);
        var group = go.Add<CanvasGroup>();
        // Every panel starts fully transparent, non-interactable and not blocking raycasts.
        group.alpha = 0;
        group.interactable = group.blocksRaycasts = false;
        var ui = go.Add<T>();
        ui.canvasGroup = group;
        return ui;
    }

    public static ParticleSystem Particles(string name, Transform parent) => Go(name, parent).Add<ParticleSystem>();

    public static Canvas Canvas(string name)
    {
        var go = Go(name, null);
        // A scale of 0.01 on x and y makes 100 canvas units span one world unit.
        go.transform.localScale = new Vector3(0.01f, 0.01f, 1);
        go.Add<CanvasScaler>();
        return go.Add<Canvas>();
    }

    /// <summary>
    /// Sprites come back in argument order, so callers index on/off pairs as 0 and 1.
    /// </summary>
    public static Sprite[] Sprites(params string[] names) => Array.ConvertAll(names, Sprite.Blank);

    /// <summary>A field the inspector sets and the script keeps private ([SerializeField]).</summary>
    public static void Set(object obj, string field, object value) =>
        obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(obj, value);
}
