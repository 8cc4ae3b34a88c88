/*
 * Plays background music and sound effects from one object that persists across scenes, keeping
 * its sources and clips in static fields so callers use static methods. Awake creates three audio
 * sources, copies the clip arrays from a resource asset and restores the saved mute flag. The
 * static methods then look up clips by enum ordinal and play, fade or mute them, so they need that
 * Awake to have run first.
 */
using UnityEngine;
using DG.Tweening;
using KoganeUnityLib;

public class SoundManager : SingletonMono<SoundManager>
{
    /// <summary>
    /// BGMの種類.
    /// </summary>
    public enum Bgm
    {
        /// <summary>
        /// Each ordinal indexes the music clip array, so this order must match the asset's clip
        /// list.
        /// </summary>
        TITLE,
        STAGE,
    }

    /// <summary>
    /// SEの種類.
    /// </summary>
    public enum Se
    {
        /// <summary>
        /// Ordinals index the effect clip array; for example COIN is 4 and plays the fifth effect
        /// clip.
        /// </summary>
        BUTTON,
        FLIPPER,
        ENEMY,
        ITEM,
        COIN,
        BUMPER,
        LEVEL_UP,
        GAME_OVER,
        REWARD
    }

    /// <summary>
    /// bgm用のAudioSource.
    /// </summary>
    private static AudioSource bgmSource;

    /// <summary>
    /// se用AudioSource.
    /// </summary>
    private static AudioSource se1Source;
    private static AudioSource se2Source;

    /// <summary>
    /// BGMのAudioClipの配列.
    /// </summary>
    private static AudioClip[] bgmClip;

    /// <summary>
    /// SEのAudioClipの配列.
    /// </summary>
    private static AudioClip[] seClip;

    /// <summary>
    /// 音楽ごとの最大ボリューム値.
    /// </summary>
    private static float maxBgmVolume(SoundManager.Bgm bgm) {
        // Any music kind without a case keeps this zero and would play silently.
        float volume = 0.0f;
        switch (bgm) {
            case SoundManager.Bgm.TITLE:
                volume = 0.8f;
                break;
            case SoundManager.Bgm.STAGE:
                volume = 0.5f;
                break;
        }
        return volume;
    }

    public static bool IsMute() {
        // True only when all three sources are muted.
        return bgmSource.mute && se1Source.mute && se2Source.mute;
    }

    //=========================================================================================
    #region monoBehaviourMethods
    public void Awake()
    {
        //重複して生成されたときは, 後に生成されたほうを削除する.
        if (this != SoundManager.Instance)
        {
            Destroy(this.gameObject);
            return;
        }
        // Keeps the object, and the sources added to it, alive across scene loads.
        DontDestroyOnLoad(this.gameObject);

        bgmSource = this.AddComponent<AudioSource>();
        bgmSource.playOnAwake = false;
        se1Source = this.AddComponent<AudioSource>();
        se1Source.playOnAwake = false;
        se2Source = this.AddComponent<AudioSource>();
        se2Source.playOnAwake = false;

        // Loaded by path from a Resources folder, then copied element by element into the static
        // arrays.
        SoundParameter soundParameter = Resources.Load<SoundParameter>("ScriptableObject/SoundParameter");

        int bgmClipLength = soundParameter.bgmClip.Length;
        bgmClip = new AudioClip[bgmClipLength];
        for (int i = 0; i < bgmClipLength; i++)
        {
            bgmClip[i] = soundParameter.bgmClip[i];
        }
        int seClipLength = soundParameter.seClip.Length;
        seClip = new AudioClip[seClipLength];
        for (int i = 0; i < seClipLength; i++)
        {
            seClip[i] = soundParameter.seClip[i];
        }
        // All three sources read the same saved int, where any nonzero value means muted, so they
        // start in step; a missing key gives 0, which means unmuted.
        bgmSource.mute = (DataSerializer.GetData<int>($"{GameManager.Save.Sound}", 0) != 0);
        se1Source.mute = (DataSerializer.GetData<int>($"{GameManager.Save.Sound}", 0) != 0);
        se2Source.mute = (DataSerializer.GetData<int>($"{GameManager.Save.Sound}", 0) != 0);
    }

    void Start()
    {

    }

    void Update()
    {

    }
    #endregion
    //----------------------------------------------------------------------------------------------

    /// <summary>
    /// ミュート/解除.
    /// </summary>
    public static void ChangeMute() {
        bgmSource.mute = !bgmSource.mute;
        se1Source.mute = !se1Source.mute;
        se2Source.mute = !se2Source.mute;
        // Since the three flips stay in step, this saves 1 after muting and 0 after unmuting.
        DataSerializer.SetData($"{GameManager.Save.Sound}", IsMute() ? 1 : 0, true);
    }
    /// <summary>
    /// BGMを流す.
    /// </summary>
    /// <param name="bgm">音楽の種類.</param>
    /// <param name="loop">ループするかどうか.</param>
    public static void PlayBgm(Bgm bgm, bool loop = true)
    {
        // If music is already playing, the track is switched with a quarter-second fade down and a
        // quarter-second fade up instead of a cut.
        if (bgmSource.isPlaying)
        {
            FadeBgm(bgm, 0.25f, 0.25f, loop);
            return;
        }
        bgmSource.loop = loop;
        bgmSource.clip = bgmClip[(int)bgm];
        bgmSource.volume = maxBgmVolume(bgm);
        bgmSource.Play();
    }

    /// <summary>
    /// BGMを流す.
    /// </summary>
    /// <param name="bgm">音楽の種類.</param>
    /// <param name="loop">ループするかどうか</param>
    public static void FadeBgm(Bgm bgm, float inTime, float outTime, bool loop = true) {
        // Ramps the volume to zero over inTime, then swaps the clip, restarts playback and ramps
        // up to the track's maximum over outTime.
        DOTween.To(() => bgmSource.volume, (float n) => bgmSource.volume = n, 0, inTime)
            .OnComplete(() => {
                bgmSource.loop = loop;
                bgmSource.clip = bgmClip[(int)bgm];
                bgmSource.Play();
                DOTween.To(() => bgmSource.volume, (float n) => bgmSource.volume = n, maxBgmVolume(bgm), outTime);
            });
    }

    /// <summary>
    /// BGMを止める.
    /// </summary>
    public static void FadeOutBgm(float time) {
        // The source stops only once the volume reaches zero and is left at that volume; PlayBgm
        // restores the maximum on its next start.
        DOTween.To(() => bgmSource.volume, (float n) => bgmSource.volume = n, 0, time)
            .OnComplete(() => bgmSource.Stop());
    }

    /// <summary>
    /// SEを鳴らす.
    /// </summary>
    /// <param name="se">SEの種類.</param>
    public static void PlaySe(Se se = Se.BUTTON, float time = 0.0f)
    {
        CoroutineUtils.CallWaitForSeconds(time, () =>
        {
            // BUTTON, FLIPPER, GAME_OVER, LEVEL_UP and REWARD use the first effect source; ENEMY,
            // ITEM, COIN and BUMPER use the second.
            if (se == Se.BUTTON || se == Se.FLIPPER || se == Se.GAME_OVER || se == Se.LEVEL_UP || se == Se.REWARD)
            {
                se1Source.PlayOneShot(seClip[(int)se]);
            }
            else
            {
                se2Source.PlayOneShot(seClip[(int)se]);
            }
        });
    }

}
