/*
 * Sets up Amplitude analytics on wake: it assigns the app id, hooks the tracking-property callback
 * and starts a session, then ends the session when the application quits.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SceneManagement;

public class Main : MonoBehaviour
{
	// Use this for initialization
	void Awake()
	{
		Debug.Log("Main launched");

		AmplitudeHelper.AppId = "YOUR_AMPLITUDE_APP_ID";

		AmplitudeHelper.Instance.FillCustomProperties += FillTrackingProperties;

		AmplitudeHelper.Instance.StartSession();

		// Only the scene named MainMenu logs the entry event.
		if (SceneManager.GetActiveScene().name == "MainMenu")
		{
			AmplitudeHelper.Instance.LogEvent("Entered main menu");
		}
	}

	private void OnApplicationQuit()
	{
		AmplitudeHelper.Instance.EndSession();
	}

	private void FillTrackingProperties(Dictionary<string, object> properties)
	{

	}

}
