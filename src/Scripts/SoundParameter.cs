/*
 * Asset holding two AudioClip arrays, bgmClip and seClip, assigned in the Inspector.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObject/Create SoundParameter", fileName = "SoundParameter")]
public class SoundParameter : ScriptableObject
{
    public AudioClip[] bgmClip;
    public AudioClip[] seClip;
}
