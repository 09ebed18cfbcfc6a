/*
 * Button callbacks for the menu, tutorial, pause and end-of-race screens. The "level" PlayerPrefs
 * string carries the chosen race into the MainRace scene: a level number, "random" or "endless".
 * Every scene change first resets both Global.Instance race flags and sets Time.timeScale back to
 * 1. Time.timeScale also works as the pause flag: Pause sets it to 0 and shows the pause buttons,
 * and Resume or Retry hides them again. EndGame reveals the end-of-race buttons with staggered
 * DOTween grow-in animations.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{

	public Button retry;
	public Button resume;
	public Button pause;
	public Button mainMenu;
	public Button levelSelect;
	public Button endRaceNextRace;
	public Button endRaceRetry;
	public Button endRaceLevelSelect;
	public Button endRaceMainMenu;
    // Use this for initialization
    void Start()
	{
		// Runs in every scene that has this component, so each one forces an 800x1280 fullscreen
		// resolution.
		Screen.SetResolution(800, 1280, true);
		
		// The null checks let one script serve scenes that assign only some of the buttons. Pause,
		// Resume, Retry and EndGame do not check, so the buttons they use must be assigned
		// wherever they are called.
		if (retry != null)
		retry.gameObject.SetActive(false);
		if (resume != null)
		resume.gameObject.SetActive(false);
		if (mainMenu != null)
		mainMenu.gameObject.SetActive(false);
		if (levelSelect != null)
		levelSelect.gameObject.SetActive(false);
		if (endRaceRetry != null)
		endRaceRetry.gameObject.SetActive(false);
		if (endRaceMainMenu != null)
		endRaceMainMenu.gameObject.SetActive(false);
		if (endRaceLevelSelect != null)
		endRaceLevelSelect.gameObject.SetActive(false);
		if (endRaceNextRace != null)
		endRaceNextRace.gameObject.SetActive(false);
	}

	void Update()
	{
		if (SceneManager.GetActiveScene().name == "Tutorial")
		{
			// A single-finger touch counts only in its Began phase, so one tap goes back to the
			// menu once rather than on every held frame.
			if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began))
			{
				SceneManager.LoadScene("MainMenu");
			}
		}
	}

    public void Play()
    {
        Global.Instance.raceStarted = false;
        Global.Instance.raceEnded = false;

        SceneManager.LoadScene("LevelSelect");
        // Resetting the time scale here means a scene left from the pause menu does not open
        // frozen.
        Time.timeScale = 1;
    }

    public void LoadLevel(int i)
    {
    		// The level is stored as a string so that the same key can also hold "random" or
    		// "endless".
    		PlayerPrefs.SetString("level", "" + i);
	        Global.Instance.raceStarted = false;
	        Global.Instance.raceEnded = false;
	        Time.timeScale = 1;
	        SceneManager.LoadScene("MainRace");

	        AmplitudeHelper.Instance.LogEvent("Level " + i + " started");		
    }

    public void NextLevel()
    {
    		// This parse assumes a numeric level. For example, "5" becomes "6", while "12" stays
    		// 12 and that race is replayed.
    		int num = int.Parse(PlayerPrefs.GetString("level"));

    		if(num < 12)
    		{
    			PlayerPrefs.SetString("level", "" + (num+1));
    		}

    		Global.Instance.raceStarted = false;
	        Global.Instance.raceEnded = false;
	        Time.timeScale = 1;
	        SceneManager.LoadScene("MainRace");

	        // The level is read back after the update, so the event logs the new number.
	        AmplitudeHelper.Instance.LogEvent("Level " + PlayerPrefs.GetString("level") + " started");		
    }

	public void Tutorial()
	{
        AmplitudeHelper.Instance.LogEvent("Tutorial checked");
        SceneManager.LoadScene("Tutorial");
    }

	public void FreeSlide()
	{
		PlayerPrefs.SetString("level", "random");
		Global.Instance.raceStarted = false;
		Global.Instance.raceEnded = false;
		Time.timeScale = 1;

		AmplitudeHelper.Instance.LogEvent("Free slide started");
		SceneManager.LoadScene("MainRace");
    }

    public void MainMenu()
    {
		Time.timeScale = 1;
		Global.Instance.raceStarted = false;
		Global.Instance.raceEnded = false;
		SceneManager.LoadScene("MainMenu");
		SoundManager.Instance.LoopMusic("ThemeJeu");
    }

	public void Endless()
	{
		PlayerPrefs.SetString("level", "endless");
		Global.Instance.raceStarted = false;
		Global.Instance.raceEnded = false;
		Time.timeScale = 1;
		
		AmplitudeHelper.Instance.LogEvent("Endless mode started");
		SceneManager.LoadScene("MainRace");
	}

    public void Exit()
    {
        Application.Quit();
    }

    public void Settings()
    {
    }

    public void Feedback()
    {
        Application.OpenURL("https://forms.example/feedback");
    }

	public void Pause()
	{
		// A time scale of 0 means the game is paused. A second press hides the four pause buttons
		// and resumes at normal speed.
		if (Time.timeScale == 0)
		{
			retry.gameObject.SetActive(false);
			resume.gameObject.SetActive(false);
			mainMenu.gameObject.SetActive(false);
			levelSelect.gameObject.SetActive(false);
			Time.timeScale = 1;
		}
		else
		{
			retry.gameObject.SetActive(true);
			resume.gameObject.SetActive(true);
			mainMenu.gameObject.SetActive(true);
			levelSelect.gameObject.SetActive(true);
			Time.timeScale = 0;
		}

	}

    public void EndGame()
    {
        // The pause button is hidden so the race cannot be paused while the end panel is shown.
        pause.gameObject.SetActive(false);
		endRaceRetry.gameObject.SetActive(true);
		endRaceMainMenu.gameObject.SetActive(true);
		endRaceNextRace.gameObject.SetActive(true);
		endRaceLevelSelect.gameObject.SetActive(true);

		// Each button's resting scale is read before it is zeroed, so the tween grows it back to
		// its Inspector size rather than to zero. Each button has its own local, as the lambdas
		// run after this method returned.
		Vector3 initialScale = endRaceNextRace.gameObject.transform.localScale;
		endRaceNextRace.gameObject.transform.localScale = new Vector3(0,0,0);
		// The delays of 0.6, 0.7, 0.8 and 0.9 seconds stagger the four buttons 0.1 s apart, and
		// each grows over 1.2 s.
		DOVirtual.DelayedCall(0.6f, () => {endRaceNextRace.gameObject.transform.DOScale(initialScale, 1.2f).SetEase(Ease.OutQuart);});

		Vector3 retryScale = endRaceRetry.gameObject.transform.localScale;
		endRaceRetry.gameObject.transform.localScale = new Vector3(0,0,0);
		DOVirtual.DelayedCall(0.7f, () => {endRaceRetry.gameObject.transform.DOScale(retryScale, 1.2f).SetEase(Ease.OutQuart);});

		Vector3 levelSelectScale = endRaceLevelSelect.gameObject.transform.localScale;
		endRaceLevelSelect.gameObject.transform.localScale = new Vector3(0,0,0);
		DOVirtual.DelayedCall(0.8f, () => {endRaceLevelSelect.gameObject.transform.DOScale(levelSelectScale, 1.2f).SetEase(Ease.OutQuart);});

		Vector3 mainMenuScale = endRaceMainMenu.gameObject.transform.localScale;
		endRaceMainMenu.gameObject.transform.localScale = new Vector3(0,0,0);
		DOVirtual.DelayedCall(0.9f, () => {endRaceMainMenu.gameObject.transform.DOScale(mainMenuScale, 1.2f).SetEase(Ease.OutQuart);});

        // Next Race is clickable only for numbered levels below 12 whose "level<N>" PlayerPrefs
        // int is above zero, e.g. level "3" needs "level3" > 0; never after a free or endless race.
        string level = PlayerPrefs.GetString("level");
        // The order of the && checks matters: the text values are ruled out before int.Parse,
        // which could not parse them.
        endRaceNextRace.interactable = level != "endless" && level != "random" && int.Parse(level) < 12 && PlayerPrefs.GetInt("level"+level) > 0;
    }

	public void LevelSelect()
	{
		Global.Instance.raceStarted = false;
		Global.Instance.raceEnded = false;

		SceneManager.LoadScene("LevelSelect");
		Time.timeScale = 1;
		SoundManager.Instance.LoopMusic("ThemeJeu");

	}
/// <summary>
/// The scene is reloaded by its own name and "level" is left unchanged, so the same race starts
/// again.
/// </summary>
public void Retry()
	{
        retry.gameObject.SetActive(false);
        resume.gameObject.SetActive(false);
		Time.timeScale = 1;
		Global.Instance.raceStarted = false;
		Global.Instance.raceEnded = false;
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// Does the same as the unpause branch of Pause.
	/// </summary>
	public void Resume()
	{
		retry.gameObject.SetActive(false);
		mainMenu.gameObject.SetActive(false);
        resume.gameObject.SetActive(false);
        levelSelect.gameObject.SetActive(false);
        Time.timeScale = 1;
	}
}
