/*
 * Applies sound-effect and music volumes, stored in PlayerPrefs as 1 or 0 by two toggles, to the
 * listed sources and the music player, and cycles the music clips in order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
    public List<AudioSource> Sources = new List<AudioSource>();

    public static SoundManager Instance;

    public AudioClip OpeningSound;

    [SerializeField]
    private Toggle SoundSlider;
    [SerializeField]
    private Toggle MusicSlider;
    public AudioClip[] InstallPart;
    public static float CurrentSoundVolume;
    public static float CurrentMusicVolume;

    void Start()
    {
        // Toggles are synced here before listeners are attached, so restoring them does not
        // trigger the handlers added below.
        SetSound(PlayerPrefs.GetFloat("SoundVolume", 1), true);
        SetMusic(PlayerPrefs.GetFloat("MusicVolume", 1), true);
        Instance = this;

        SoundSlider.onValueChanged.AddListener(delegate (bool f) {
            PlayerPrefs.SetFloat("SoundVolume", f ? 1 : 0);
            SetSound(f ? 1 : 0);
        });

        MusicSlider.onValueChanged.AddListener(delegate (bool f) {
            PlayerPrefs.SetFloat("MusicVolume", f ? 1 : 0);
            SetMusic(f ? 1 : 0);
        });

        StartCoroutine(ChangeMusic(0));
    }

    public void SetSound(float value, bool SetSlider = false)
    {
        CurrentSoundVolume = value;
        foreach (AudioSource a in Sources)
        {
            // Destroyed or unassigned sources are skipped.
            if (a != null)
            {
                a.volume = value;
            }
        }

        if (SetSlider)
        {
            SoundSlider.isOn = value > 0;
        }
    }

    public void SetMusic(float value, bool SetSlider = false)
    {
        CurrentMusicVolume = value;
        MusicPlayer.volume = value;

        if (SetSlider)
        {
            MusicSlider.isOn = value > 0;
        }
    }

    public AudioSource MusicPlayer;

    public AudioClip[] Musics;

    public void PlayMusic(bool value)
    {
        // Mutes or restores music without touching the saved volume.
        MusicPlayer.volume = value ? CurrentMusicVolume : 0;
    }

    IEnumerator ChangeMusic(int Current)
    {
        // The first wait uses Musics[0]'s length and the first clip started here is Musics[1]
        // (Musics[0] again when there is one clip); after the last clip it wraps to 0.
        yield return new WaitForSeconds(Musics[Current].length);
        Current++;
        if (Current >= Musics.Length)
        {
            Current = 0;
        }
        MusicPlayer.clip = Musics[Current];
        MusicPlayer.Play();

        StartCoroutine(ChangeMusic(Current));
    }
}
