/*
 * Keeps one object alive across scene loads, holding race state flags and the medal time limits
 * for each level. medalsTime has twelve rows of four times each, ordered bronze, silver, gold,
 * platinum, and each row gets smaller toward platinum, e.g. level 1: 31, 27, 24, 22.
 */
using UnityEngine;

public class Global : MonoBehaviour 
{
    // Singleton

    private static Global instance;
    public static Global Instance { get { return instance; } }

    /// <summary>
    /// The object is marked persistent before the duplicate check. If another instance already
    /// exists, this later copy destroys itself, so the first one stays as Instance.
    /// </summary>
    void Awake() {
        DontDestroyOnLoad(gameObject);

        if (instance != null && instance != this) {
            Destroy(this.gameObject);
        } else {
            instance = this;
        }
    }

    public bool raceStarted;
    public bool raceEnded;

    //bronce, silver, gold, platinum
    public float[][] medalsTime = new float[][]
    { // level 1
        new float[] { 31f, 27f, 24f, 22f },
        // level 2
        new float[] { 27f, 24f, 21f, 20.35f },
        // level 3
        new float[] { 33f, 30f, 28.5f, 27.7f },
        // level 4
        new float[] { 33f, 30f, 28.7f, 27.7f },
        // level 5
        new float[] { 41f, 37f, 35.5f, 34.5f },
        // level 6
        new float[] { 39f, 35f, 33.5f, 32.75f },
        // level 7
        new float[] { 39f, 35f, 33f, 31.7f },
        // level 8
        new float[] { 41.5f, 38.5f, 36.5f, 35f },
        // level 9
        new float[] { 41f, 38.5f, 37f, 35.3f },
        // level 10
        new float[] { 40.5f, 37f, 35f, 33.2f },
        // level 11
        new float[] { 39.5f, 36.5f, 35f, 33.5f },
        // level 12
        new float[] { 41f, 38.5f, 37.5f, 36.7f },
    };
}
