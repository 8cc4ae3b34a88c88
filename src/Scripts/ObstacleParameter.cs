/*
 * Obstacle catalogue asset: each Data entry pairs a Name, a Type, an integer Probability and a
 * sprite, held in a main list, a big list and a lone SpecialDiamond field.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObject/Create ObstacleParameter", fileName = "ObstacleParameter")]
public class ObstacleParameter : ScriptableObject
{
    /// <summary>
    /// Unity stores enums as integers; reordering members changes what saved assets mean.
    /// </summary>
    public enum Name
    {
        Square,
        Circle,
        Triangle,
        SpinSquare,
        SpinTriangle,
        Bumper,
        Diamond,
        Plus,
        PowerUp,
        Stop,
        ScallUp,
        BaseUp,
        SpecialDiamond
    }

    public enum Type
    {
        Enemyx1,
        Enemyx2,
        Item
    }

    [System.Serializable]
    public class Data
    {
        public Name Name;

        public Type Type;

        public int Probability;

        public Sprite Sprite;
    }

    public List<Data> DataList;

    public Data SpecialDiamond;

    public List<Data> BigDataList;
}
