using UnityEngine;

using System.Collections.Generic;


public class FileManager : MonoBehaviour 
{

    public static int levelCount = 3;

    private static FileManager instance;
    public static FileManager Instance { get { return instance; } }

    private List<int> medals = new List<int>();

    void Awake() {
        // The object survives scene loads; a later copy destroys itself so only the first instance
        // stays.
        DontDestroyOnLoad(gameObject);

        if (instance != null && instance != this) {
            Destroy(this.gameObject);
        } else {
            instance = this;
        }
    }

	// Use this for initialization
	void Start () 
    {
        // If it's the first launch of our game, we start filling our own file
	    if(PlayerPrefs.GetInt("launched?") != 1284)
        {
            PlayerPrefs.SetInt("launched?", 1284);
            for (int i = 0; i < levelCount; i++)
            {
                medals.Add(0); // We must create a medal in the list for each level
                PlayerPrefs.SetInt("level"+(i+1), 0); // We also set each level to 0 in the file
                PlayerPrefs.Save();
            }
        }
        else
        {
            for (int i = 0; i < levelCount; i++)
            {
                // Missing level keys count as no medal, so medals always has levelCount entries.
                if (PlayerPrefs.HasKey("level" + (i + 1)))
                    medals.Add(PlayerPrefs.GetInt("level"+(i+1)));
                else
                    medals.Add(0);
            }
        }
        
	}
}
