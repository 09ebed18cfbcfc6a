using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LevelUnlockerController : MonoBehaviour
{
    public Button[] levelButtons;
    public Button deleteSaveButton;
    public Button mainMenu;
    public GameObject popUpText;

	// Use this for initialization
	void Start ()
    {
        popUpText.SetActive(false);

		for (int i = 0; i < levelButtons.Length; i++)
        {
            // We have a counter (i) so we're able to check if the previous level was finished
            // We make sure the level that is being checked is not the first (as we want it to be avaiable by default (that's why i != 0)
            // We also check if the level is not avaiable (previous Level not finished) or if its value is 0 (not unlocked)
			Button level = levelButtons[i];
			if(i != 0)
			{
				// Button i belongs to level i + 1, so "level" + i is the previous level; it is
				// locked unless that level has a nonzero medal value.
				if (!PlayerPrefs.HasKey ("level" + i) || (PlayerPrefs.HasKey ("level" + i) && PlayerPrefs.GetInt ("level" + i) == 0))
					level.interactable = false;
			}

            // We get the objects of the medals created in each level button (UI Buttons)
            GameObject bronzeMedal = level.transform.FindChild("BronzeMedal").gameObject;
            GameObject silverMedal = level.transform.FindChild("SilverMedal").gameObject;
            GameObject goldMedal = level.transform.FindChild("GoldMedal").gameObject;
            GameObject platinumMedal = level.transform.FindChild("PlatinumMedal").gameObject;

            // We disable all the gameObjects
            bronzeMedal.SetActive(false);
            silverMedal.SetActive(false);
            goldMedal.SetActive(false);
            platinumMedal.SetActive(false);

            // If the level was played
            if (PlayerPrefs.HasKey ("level" + (i + 1)))
            {
                // Acces the value of the key
                int levelScore = PlayerPrefs.GetInt("level" + (i + 1));

                // If the value is more than 0, enable the first medal
                if (levelScore > 0)
                    bronzeMedal.SetActive(true);
                // If the value is more than 1, enable the second medal
                if (levelScore > 1)
                    silverMedal.SetActive(true);
                // Same concept applies above
                if (levelScore > 2)
                    goldMedal.SetActive(true);
                // Same concept applies above
                if (levelScore > 3)
                    platinumMedal.SetActive(true);
            }	  
        }     
	}

    public void deleteSaveButtonPressed()
    {
        // Hide every button
        foreach (Button level in levelButtons)
            level.gameObject.SetActive(false);

        // The level and menu buttons are hidden while the confirmation text is shown, so only the
        // yes and no choices are left.
        popUpText.SetActive(true);
        mainMenu.gameObject.SetActive(false);

    }

    public void deleteSaveYesButton()
    {
        // This also clears the launch marker, so the save keys are recreated on the next
        // FileManager start.
        PlayerPrefs.DeleteAll(); // Delete all data stored      
        SceneManager.LoadScene(SceneManager.GetActiveScene().name); // Reload the scene
    }

    public void deleteSaveNoButton()
    {
        // Show every button
        foreach (Button level in levelButtons)
            level.gameObject.SetActive(true);

        mainMenu.gameObject.SetActive(true);
        popUpText.SetActive(false);
    }
}
