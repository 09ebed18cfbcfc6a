/*
 * Plays every game sound through one persistent instance. Awake keeps the first instance across
 * scene loads and splits its three AudioSource components into one-shot effects, the main theme
 * and the snow-slide loop. Callers pass sound names: PlayOnce looks up a clip, while LoopMusic and
 * StopLoop switch the looping sources.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{

    private static SoundManager instance;

    //AUDIO CLIPS
    public AudioClip sndBoost,
        sndClick,
        sndSnowSlide,
        sndSnowPileImpact,
        sndLaunch,
        sndFootstep1,
        sndFootstep2,
        sndFootstep3,
        sndFootstep4,
        sndCoin,
        sndRaceTheme,
        sndMenuTheme,
        sndMedalEarned;

    private AudioSource sourceOther;
    private AudioSource sourceMainTheme;
    private AudioSource sourceSnowSlide;

    public static SoundManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        //set SoundManager to Dont_Destroy_On_Load

        DontDestroyOnLoad(gameObject);
        // DontDestroyOnLoad runs first, so a later copy that finds an existing instance destroys
        // its own object, and the first instance stays the one Instance returns.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
        }

        //get the three audio source
        AudioSource[] allAudioSources = GetComponents<AudioSource>();
        // Sources are taken by component order, so the object needs at least three AudioSource
        // components in this order.
        sourceOther = allAudioSources[0];
        sourceMainTheme = allAudioSources[1];
        sourceSnowSlide = allAudioSources[2];
    }

    public void PlayOnce(string snd)
    {
        sourceOther.PlayOneShot(getAudioClipFromName(snd));
    }

    public void LoopMusic(string snd)
    {
        switch(snd)
        {
            // "ThemeJeu" plays the menu clip. Names not listed in this switch do nothing.
            case "ThemeJeu":
                sourceMainTheme.Stop();
                sourceMainTheme.clip = sndMenuTheme;
                sourceMainTheme.Play();
                Debug.Log(sourceMainTheme.clip.name);
                break;
            case "RaceTheme":
                sourceMainTheme.Stop();
                sourceMainTheme.clip = sndRaceTheme;
                sourceMainTheme.Play();
                break;
            case "SnowSlide":
                sourceSnowSlide.Play();
                break;
        }

    }

    public void StopLoop(string snd)
    {
        switch (snd)
        {
            case "ThemeJeu":
                // Pauses rather than stops; "RaceTheme" has no case here and keeps playing.
                sourceMainTheme.Pause();
                break;
            case "SnowSlide":
                sourceSnowSlide.Pause();
                break;
        }
    }

    private AudioClip getAudioClipFromName(string name)
    {
        switch (name)
        {
            case "Boost":
                return sndBoost;
            case "Coin":
                return sndCoin;
            case "MedalEarned":
                return sndMedalEarned;
            case "Click":
                return sndClick;
            case "SnowSlide":
                return sndSnowSlide;
            case "SnowPileImpact":
                return sndSnowPileImpact;
            case "Launch":
                return sndLaunch;
            case "Footstep":
                // The integer Random.Range excludes 4, so each of the four footstep clips has an
                // equal chance.
                switch (Random.Range(0, 4))
                {
                    case 0:
                        return sndFootstep1;
                    case 1:
                        return sndFootstep2;
                    case 2:
                        return sndFootstep3;
                    case 3:
                        return sndFootstep4;

                    default:
                        return sndFootstep1;
                }
        }
        // Any unrecognised name falls back to the click sound.
        return sndClick;
    }

}
