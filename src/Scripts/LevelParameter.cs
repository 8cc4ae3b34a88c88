/*
 * One ScriptableObject asset holding a list of per-level settings, each a Serializable Level entry
 * Unity edits in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObject/Create LevelParameter", fileName = "LevelParameter")]
public class LevelParameter : ScriptableObject
{
    [System.Serializable]
    public class Level
    {
        public int MinHp;
        public int MaxHp;

        public int MinBigHp;
        public int MaxBigHp;

        public int MaxScore;

        public int MinBall;

        /// <summary>
        /// Float, so fractional values are allowed.
        /// </summary>
        public float MakeBallWaitTime;

        public int PowerUpRate;
    }

    public List<Level> LevelList;
}
