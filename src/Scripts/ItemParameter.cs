/*
 * Two catalogues, balls and flippers, are stored in one ScriptableObject asset; the nested classes
 * are Serializable so Unity saves and edits list entries in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObject/Create ItemParameter", fileName = "ItemParameter")]
public class ItemParameter : ScriptableObject
{
    [System.Serializable]
    public class Ball
    {
        public string Name;

        public int CostPoint;

        public int LayerNum;

        public Sprite Sprite;
    }

    public List<Ball> BallList;

    [System.Serializable]
    public class Flipper
    {
        public string Name;

        public int CostPoint;

        public int LayerNum;

        /// <summary>
        /// Separate left and right sprites, unlike a ball's one.
        /// </summary>
        public Sprite LeftSprite;

        public Sprite RightSprite;
    }

    public List<Flipper> FlipperList;
}
