/*
 * Plays the diamond particles with maxParticles set to count, then after one second stops them and
 * invokes cb, which may be null.
 */
using System;
using UnityEngine;
using DG.Tweening;

// ダイヤを獲得した時のエフェクト
public class EffectDiamond : SingletonMono<EffectDiamond>
{
    const float time = 1f;

    public void Show(int count, Action cb)
    {
        var ps = GetComponent<ParticleSystem>();
        var main = ps.main;
        main.maxParticles = count;
        ps.Play();

        DOVirtual.DelayedCall(time, () =>
        {
            ps.Stop();
            cb?.Invoke();
        });
    }
}
