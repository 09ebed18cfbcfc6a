// The engine's part for the scripts in src/: builds the four scenes in code, wires the buttons,
// feeds typed input and runs the frames. The commands are listed in README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the race's player and the last-entered table as static state across commands. Common
/// clears both on every scene build and only BuildMainRace sets the player again, so enter, leave
/// and hit find something only in the race.
/// </summary>
public static class Program
{
    private const string Usage = "commands: click NAME, tap, touch X [FRAMES], key left|right [FRAMES], enter TAG, leave TAG, hit TAG, wait SECONDS, show, quit";

    // The race's player, for enter, leave and hit, and the object last entered with each tag.
    private static GameObject player;
    /// <summary>
    /// Overwritten on each enter with the same tag, so leave acts only on the most recent such
    /// object. Leave doesn't remove the entry, so a second leave sends the same exit again.
    /// </summary>
    private static readonly Dictionary<string, GameObject> lastEntered = new Dictionary<string, GameObject>();

    public static void Main()
    {
        AddScenes();
        SceneManager.LoadScene("MainMenu");
        // LoadScene only marks MainMenu as pending. This empty frame builds it at the frame's end
        // and runs Start, so the menu exists before the first command is read.
        Frames(1, null);
        string line;
        // Reading stops at end of input, on a quit line, or once a script has asked to quit. In
        // each case Engine.Quit below still sends OnApplicationQuit and saves PlayerPrefs.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                // Empty entries are dropped, so extra spaces are harmless. Anything a command
                // throws, such as a word that isn't a number, is written out and the next line is
                // read.
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        Engine.Quit();
    }

    public static void AddScenes()
    {
        Engine.scenes["MainMenu"] = BuildMainMenu;
        Engine.scenes["LevelSelect"] = BuildLevelSelect;
        Engine.scenes["MainRace"] = BuildMainRace;
        Engine.scenes["Tutorial"] = () => Common();
    }

    private static void Run(string[] words)
    {
        string argument = words.Length > 1 ? words[1] : null;
        // Only touch and key use this third word, as a frame count, but it is parsed for every
        // command, so "click Play x" throws before anything runs. "touch 120 30" holds a touch at
        // x 120 for 30 frames.
        int frames = words.Length > 2 ? int.Parse(words[2]) : 1;
        // A command that takes an argument is matched as "NAME _", so one left without it gets the usage.
        switch (words.FirstOrDefault() + (argument == null ? "" : " _"))
        {
            case "click _":
                Click(argument);
                break;
            case "tap":
                // Input is cleared after every frame, so the press lasts exactly one frame; a
                // second frame with nothing pressed follows.
                Frames(1, () => Input.mouseDown = true);
                Frames(1, null);
                break;
            case "touch _":
                float x = float.Parse(argument, CultureInfo.InvariantCulture);
                int frame = 0;
                // The touch is added anew each frame because input is cleared. The captured
                // counter makes the first frame Began and the rest Stationary, so "touch 50 3"
                // gives Began, Stationary, Stationary at (50, 0).
                Frames(frames, () => Input.touches.Add(new Touch { phase = frame++ == 0 ? TouchPhase.Began : TouchPhase.Stationary, position = new Vector2(x, 0) }));
                break;
            case "key _":
                // Any argument but "left" holds the right arrow, so "key up 5" presses right for
                // five frames.
                Frames(frames, () => Input.keys.Add(argument == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow));
                break;
            case "enter _":
            case "hit _":
                Reach(words[0], argument);
                break;
            case "leave _":
                if (lastEntered.TryGetValue(argument, out GameObject left))
                {
                    player.SendMessage("OnTriggerExit", left.GetComponent<Collider>());
                    Frames(1, null);
                }
                else
                {
                    Console.WriteLine("nothing tagged " + argument + " was entered");
                }
                break;
            case "wait _":
                // Seconds become whole frames of Time.fixedDeltaTime, 0.02 s, so "wait 1.5" runs
                // 75 frames. Time.timeScale doesn't change the count, so waiting while paused
                // still runs frames.
                Frames((int)Math.Round(double.Parse(argument, CultureInfo.InvariantCulture) / Time.fixedDeltaTime), null);
                break;
            case "show":
                foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    Show(root.transform, "");
                }
                break;
            // Reached by an unknown command, an empty line, or a wrong number of words, as "tap 3"
            // becomes "tap _" and "click" alone stays "click".
            default:
                Console.WriteLine(Usage);
                break;
        }
    }

    /// <summary>
    /// Input is set before each frame because RunFrame clears it at the frame's end. The loop stops
    /// early once a script asks to quit, cutting a long wait short.
    /// </summary>
    private static void Frames(int count, Action input)
    {
        for (int i = 0; i < count && !Engine.quitRequested; i++)
        {
            input?.Invoke();
            Engine.RunFrame();
        }
    }

    private static void Click(string name)
    {
        // Find only sees objects whose parents are all active, so a hidden button reports as
        // missing. With two objects of one name, the first created wins.
        Button button = GameObject.Find(name)?.GetComponent<Button>();
        // A locked button only gets a message: its listeners are not called and no frame runs.
        if (button == null || !button.interactable)
        {
            Console.WriteLine(button == null ? "no button " + name + " on screen" : name + " is locked");
            return;
        }
        button.onClick.Invoke();
        Frames(1, null);
    }

    // Moves the player to the next object with the tag down the slope and reports the contact.
    private static void Reach(string how, string tag)
    {
        // Takes the nearest tagged object strictly ahead in z. With the player at z 0 and targets
        // at 10 and 50 it picks 10; the player then sits at z 10, so the next call picks 50. With
        // no player it reports nothing ahead.
        GameObject target = player == null ? null : GameObject.FindGameObjectsWithTag(tag)
            .Where(o => o.transform.position.z > player.transform.position.z)
            .OrderBy(o => o.transform.position.z).FirstOrDefault();
        if (target == null)
        {
            Console.WriteLine("no " + tag + " ahead");
            return;
        }
        player.transform.position = target.transform.position;
        if (how == "hit")
        {
            // A hit isn't recorded in lastEntered, so no later leave pairs with it.
            player.SendMessage("OnCollisionEnter", new Collision(target));
        }
        else
        {
            lastEntered[tag] = target;
            player.SendMessage("OnTriggerEnter", target.GetComponent<Collider>());
        }
        Frames(1, null);
    }

    private static void Show(Transform t, string indent)
    {
        GameObject go = t.gameObject;
        if (!go.activeSelf)
        {
            return;
        }
        string line = indent + go.name;
        Text text = go.GetComponent<Text>();
        Button button = go.GetComponent<Button>();
        Rigidbody body = go.GetComponent<Rigidbody>();
        line += text == null ? "" : " \"" + text.text.Replace("\n", " ") + "\"";
        line += button == null || button.interactable ? "" : " [locked]";
        line += (t.localScale - new Vector3(1, 1, 1)).magnitude == 0 ? "" : " scale " + t.localScale;
        line += body == null ? "" : " position " + t.position + " velocity " + body.velocity;
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++)
        {
            Show(t.GetChild(i), indent + "  ");
        }
    }

    // What every scene holds: Main, and a UIController that the scene's buttons call.
    private static UIController Common()
    {
        // Cleared when the new scene starts building, after the load has removed the old scene's
        // objects, so no command reaches them.
        player = null;
        lastEntered.Clear();
        Make("Main").AddComponent<Main>();
        return Make("UIController").AddComponent<UIController>();
    }

    private static GameObject Make(string name, Transform parent = null, float depth = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        if (depth > 0)
        {
            // Deeper parts sit lower and further along the slope: depth 50 gives the local
            // position (0, -50, 50). Depth 0 leaves the object at its parent's position.
            go.transform.localPosition = new Vector3(0, -depth, depth);
        }
        return go;
    }

    private static Button Button(string name, UnityAction onClick, Transform parent = null)
    {
        Button button = Make(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    private static Text Text(string name, string text = "", Transform parent = null)
    {
        Text component = Make(name, parent).AddComponent<Text>();
        component.text = text;
        return component;
    }

    private static void BuildMainMenu()
    {
        UIController ui = Common();
        Make("Global").AddComponent<Global>();
        Make("FileManager").AddComponent<FileManager>();
        GameObject sound = Make("SoundManager");
        sound.AddComponent<AudioSource>();
        AudioSource theme = sound.AddComponent<AudioSource>();
        AudioSource slide = sound.AddComponent<AudioSource>();
        SoundManager manager = sound.AddComponent<SoundManager>();
        // Each clip is a blank placeholder named after its field: sndCoin plays "Coin".
        foreach (FieldInfo field in typeof(SoundManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
        {
            // This runs before theme and slide read sndMenuTheme and sndSnowSlide below, so they
            // receive these new clips.
            field.SetValue(manager, new AudioClip { name = field.Name.Substring(3) });
        }
        theme.clip = manager.sndMenuTheme;
        slide.clip = manager.sndSnowSlide;
        foreach (string name in new[] { "Play", "Tutorial", "FreeSlide", "Endless", "Settings", "Feedback", "Exit" })
        {
            // Each button calls the UIController method bearing its own name, so "Play" calls
            // ui.Play. A name without a matching parameterless method makes CreateDelegate throw
            // while the scene is built.
            Button(name, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), ui, name));
        }
    }

    private static void BuildLevelSelect()
    {
        UIController ui = Common();
        LevelUnlockerController unlocker = Make("LevelUnlocker").AddComponent<LevelUnlockerController>();
        unlocker.levelButtons = new Button[12];
        for (int i = 0; i < 12; i++)
        {
            // A fresh copy per pass gives each lambda its own number: Level1 loads 1 and Level12
            // loads 12. Capturing i itself would make every button load 13.
            int level = i + 1;
            unlocker.levelButtons[i] = Button("Level" + level, () => ui.LoadLevel(level));
            foreach (string medal in new[] { "BronzeMedal", "SilverMedal", "GoldMedal", "PlatinumMedal" })
            {
                Make(medal, unlocker.levelButtons[i].transform).AddComponent<Image>();
            }
        }
        unlocker.deleteSaveButton = Button("DeleteSave", unlocker.deleteSaveButtonPressed);
        unlocker.mainMenu = Button("MainMenu", ui.MainMenu);
        unlocker.popUpText = Text("PopUpText").gameObject;
        // Yes and No are children of the pop-up, so hiding it also hides them from Find and show.
        Button("Yes", unlocker.deleteSaveYesButton, unlocker.popUpText.transform);
        Button("No", unlocker.deleteSaveNoButton, unlocker.popUpText.transform);
    }

    private static void BuildMainRace()
    {
        UIController ui = Common();
        ui.pause = Button("Pause", ui.Pause);
        ui.resume = Button("Resume", ui.Resume);
        ui.retry = Button("Retry", ui.Retry);
        ui.mainMenu = Button("MainMenu", ui.MainMenu);
        ui.levelSelect = Button("LevelSelect", ui.LevelSelect);
        ui.endRaceNextRace = Button("NextRace", ui.NextLevel);
        // The main action's button is drawn larger than the others.
        ui.endRaceNextRace.transform.localScale = new Vector3(1.5f, 1.5f, 1);
        ui.endRaceRetry = Button("EndRetry", ui.Retry);
        ui.endRaceLevelSelect = Button("EndLevelSelect", ui.LevelSelect);
        ui.endRaceMainMenu = Button("EndMainMenu", ui.MainMenu);

        GameObject world = Make("World");
        GameObject speedTrails = Make("SpeedTrails");
        player = Make("Player");
        player.AddComponent<Rigidbody>();
        player.AddComponent<Animator>();
        PlayerController controller = player.AddComponent<PlayerController>();
        controller.camHolder = Make("CamHolder", player.transform);
        GameObject cam = Make("MainCamera", controller.camHolder.transform);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        controller.speedTrails = speedTrails;
        // The trail is taken out of the scene at once, so it is neither found nor shown there;
        // only copies made from it are.
        controller.trailPrefab = Engine.Asset(Make("Trail"));
        controller.uicontroller = ui;
        controller.tapToStart = Text("TapToStart", "Tap to start");
        controller.raceTimeText = Text("RaceTime");
        controller.collectibleText = Text("Coins");
        controller.raceCalculText = Text("RaceCalcul");
        controller.raceFinalText = Text("RaceFinal");
        controller.medalEarned = Text("MedalEarned");
        controller.bronzeMedalImage = Make("BronzeMedal").AddComponent<Image>();
        controller.silverMedalImage = Make("SilverMedal").AddComponent<Image>();
        controller.goldMedalImage = Make("GoldMedal").AddComponent<Image>();
        controller.platinumMedalImage = Make("PlatinumMedal").AddComponent<Image>();
        controller.medalsTimeHolder = Make("MedalsTime");
        foreach (string medal in new[] { "Bronze", "Silver", "Gold", "Platinum" })
        {
            Text(medal + "Time", "", controller.medalsTimeHolder.transform);
        }

        ChunkSpawnerController spawner = Make("ChunkSpawner").AddComponent<ChunkSpawnerController>();
        spawner.world = world;
        spawner.player = player;
        spawner.speedTrails = speedTrails;
        spawner.chunkPrefabs = Enumerable.Range(0, 24).Select(i => Chunk("Chunk" + i, "GroundCheck", "Collectible", "Boost", "SnowPile", "Obstacle")).ToArray();
        spawner.chunkStartPrefab = Chunk("ChunkStart", "GroundCheck", "SlidingBox");
        spawner.chunkEndPrefab = Chunk("ChunkEnd", "GroundCheck", "RemoveCam", "EndCheck");
    }

    // A chunk prefab: a tagged trigger object a tag, each one further down the slope.
    private static GameObject Chunk(string name, params string[] tags)
    {
        GameObject chunk = Make(name);
        for (int i = 0; i < tags.Length; i++)
        {
            // Parts are spaced 40 apart from depth 10. In a middle chunk, GroundCheck,
            // Collectible, Boost, SnowPile and Obstacle sit at depths 10, 50, 90, 130 and 170, the
            // order in which Reach meets them.
            GameObject part = Make(tags[i], chunk.transform, 10 + 40 * i);
            part.tag = tags[i];
            part.AddComponent<Collider>();
            if (tags[i] == "Collectible")
            {
                part.AddComponent<CollectibleController>();
            }
            if (tags[i] == "Obstacle")
            {
                part.AddComponent<RandomRotation>();
            }
        }
        // Taken out of the scene before the load wakes the new objects, so the prefab's own
        // scripts never get Awake or Start; copies made from it do.
        return Engine.Asset(chunk);
    }
}
