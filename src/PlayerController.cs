/*
 * Drives a downhill sliding race. Update latches taps, runs the race clock, and derives the camera
 * field of view, the camera yaw, the decaying boost speed limit and the tilt animation from the
 * rigidbody velocity. FixedUpdate clamps and damps that velocity and turns keyboard or touch input
 * into sideways speed, or into forward pushes before sliding begins. Trigger and collision
 * callbacks change the shared state: a sliding box starts sliding, boost pads raise
 * maxVerticalSpeed for boostReloadTime seconds, ground triggers toggle isGrounded and the speed
 * trail, and the end trigger calls endRace. endRace scores the run and saves the medal.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    // Maximum speed in Z
    public float maxVerticalSpeed = 20f;
    /// <summary>
    /// Value of maxVerticalSpeed captured in Start. Boosts scale from it, the post-boost decay
    /// returns to it, and Update caps maxVerticalSpeed at eight times it.
    /// </summary>
    private float startingMaxVerticalSpeed;

    // speed when going left or right
    public float horizontalSpeed = 3f;

    // cooldown before respawning a speed trail
    private float trailReloadTime = 0.1f;
    private float trailCooldown;

    // boosting stuff
    [Range(1f,4f)]
    public float boostingValue = 4f;
    private bool isBoosting = false;
    public float boostReloadTime = 3f;
    /// <summary>
    /// Seconds left before Update lets maxVerticalSpeed decay again. Each Boost trigger resets it
    /// to boostReloadTime, so overlapping boosts extend the hold.
    /// </summary>
    private float boostCooldown;

    // Self, RigidBody
    private Rigidbody rb;

    public GameObject camHolder;

    /// <summary>
    /// Parent for detached trails; removeTrail moves the current trail under it so the trail stays
    /// in the scene instead of following the player.
    /// </summary>
    public GameObject speedTrails;

    // Speed effect prefab
    public GameObject trailPrefab;

    // TrailRenderer
    private GameObject trail;

    // The player animator
    private Animator animator;

    // Detect is the player is touching the ground
    private bool isGrounded = true;

    //boolean that tells if the player is sliding right now
    private bool isSliding = false;

    // tips to start text
    public Text tapToStart;

    // ice intensity coeff
    [Range (0f, 1f)]
    public float icePatchIntensity = 0.5f;
    // turn over intensity coeff
    [Range(1f, 6f)]
    public float turningIntensity = 2f;

    // medals and times the player has to reach to get a medal
    public GameObject medalsTimeHolder;
    public UIController uicontroller;

    // race Time
    private float raceTime = 0f;
    public Text raceTimeText;

    // Stats
    private int numberOfSnowPilesHit = 0;
    private int numberOfObstaclesHit = 0;
    private int numberOfWallsHit = 0;

    // cam stuff
    private Camera cam;

    /// <summary>
    /// Coins picked up this race. Each coin is shown in the UI and is worth 0.1 s off the final
    /// time in endRace.
    /// </summary>
    private int collectibleCount = 0;
    public Text collectibleText;
    public Text raceFinalText;
    public Text raceCalculText;

    public Text medalEarned;
    public Image bronzeMedalImage;
    public Image silverMedalImage;
    public Image goldMedalImage;
    public Image platinumMedalImage;

    private bool hasTricked = false;

    // a click or new touch seen in Update, kept until the next physics step uses it
    private bool tapped = false;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        // Cached once; Update changes this camera's field of view, and the RemoveCam trigger moves
        // it.
        cam = Camera.main;
    }

    // Use this for initialization
    void Start()
    {
        SoundManager.Instance.LoopMusic("RaceTheme");
        startingMaxVerticalSpeed = maxVerticalSpeed;
        createTrail();
        raceCalculText.gameObject.SetActive(false);
        raceFinalText.gameObject.SetActive(false);
        medalEarned.gameObject.SetActive(false);
        bronzeMedalImage.gameObject.SetActive(false);
        silverMedalImage.gameObject.SetActive(false);
        goldMedalImage.gameObject.SetActive(false);
        platinumMedalImage.gameObject.SetActive(false);

        string level = PlayerPrefs.GetString("level");
        // Any level other than endless or random is parsed as a 1-based number indexing
        // Global.Instance.medalsTime. Its four entries are the bronze, silver, gold and platinum
        // target times shown before the start.
        if (level != "endless" && level != "random")
        {
            medalsTimeHolder.transform.GetChild(0).GetComponent<Text>().text = "Bronze\n" + timeToText(Global.Instance.medalsTime[int.Parse(level) - 1][0]);
            medalsTimeHolder.transform.GetChild(1).GetComponent<Text>().text = "Silver\n" + timeToText(Global.Instance.medalsTime[int.Parse(level) - 1][1]);
            medalsTimeHolder.transform.GetChild(2).GetComponent<Text>().text = "Gold\n" + timeToText(Global.Instance.medalsTime[int.Parse(level) - 1][2]);
            medalsTimeHolder.transform.GetChild(3).GetComponent<Text>().text = "Platinum\n" + timeToText(Global.Instance.medalsTime[int.Parse(level) - 1][3]);
        }
    }

    // spawn trailrenderer in player.
    private void createTrail()
    {
        // Keeps at most one attached trail, so landing while a trail already exists reuses it.
        if (trail == null)
        {
            trail = Instantiate(trailPrefab, transform.position, Quaternion.identity);
            trail.transform.SetParent(this.transform);
        }
    }

    // remove trailrenderer from player
    private void removeTrail()
    {
        if (trail != null)
        {
            // Reparenting rather than destroying leaves the old trail where it was in the world.
            // Clearing the field lets the next createTrail spawn a fresh one.
            trail.transform.SetParent(speedTrails.transform);
            trail = null;
        }
    }
    // Update is called once per frame
    void Update()
    {
        trailCooldown -= Time.deltaTime;
        // A click or touch can happen in a frame with no physics step, so it is ORed in and kept
        // until FixedUpdate clears it.
        tapped = tapped || Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began);

        if (Global.Instance.raceStarted && !Global.Instance.raceEnded)
        {
            // The clock only runs between the first tap and endRace, so waiting at the start line
            // costs no time.
            raceTime += Time.deltaTime;
        }

        // adapt cam fov to speed for more dynamic
        if (isSliding && !Global.Instance.raceEnded)
        {
            // The FOV grows with forward speed relative to 1.5 times the current limit and is
            // capped at 71. For example, z = 15 with a limit of 20 gives 50 + 30 × 0.5 = 65, and
            // any ratio above 0.7 reaches the 71 cap.
            cam.fieldOfView = Mathf.Min(50 + 30 * Mathf.Min(1, rb.velocity.z / (1.5f * maxVerticalSpeed)), 71);
        }

        // update race time and format it
        raceTimeText.text = timeToText(raceTime);
        // Handle the rotation of the camera
        camHolder.transform.rotation = Quaternion.Euler(new Vector3(camHolder.transform.rotation.eulerAngles.x, rb.velocity.x / (horizontalSpeed * 1.2f), camHolder.transform.rotation.eulerAngles.z));

        // Caps stacked boosts at eight times the starting limit before the decay below runs.
        maxVerticalSpeed = Mathf.Min(maxVerticalSpeed, 8f * startingMaxVerticalSpeed);
        // Remove boost effect if time is up
        boostCooldown -= Time.deltaTime;
        // Once the boost hold ends, the limit shrinks by 5% per frame down to the starting value.
        // For example, 80 falls to 20 in about 27 frames, since 0.95^27 ≈ 0.25.
        if (boostCooldown <= 0f)
        {
            isBoosting = false;
            // if boost, decrease rate increase
            maxVerticalSpeed = Mathf.Max(maxVerticalSpeed * 0.95f, startingMaxVerticalSpeed);
        }

        // Handle the speed tilt animation
        animator.SetFloat("Direction Blend", rb.velocity.x / horizontalSpeed);

        // Update UI
        collectibleText.text = "Coins: " + collectibleCount;
    }

    // Handles the player movement
    private void FixedUpdate()
    {
        // Moving left or right => can only move left or right while grounded
        if (!isGrounded)
        {
            // While airborne, vertical speed is multiplied by 1.01 each physics step. With no
            // finger on screen, sideways speed is divided by 1.4 so it fades. Forward speed is
            // clamped to maxVerticalSpeed in every branch.
            if (Input.touchCount == 0)
            {
                rb.velocity = new Vector3(rb.velocity.x / 1.4f, rb.velocity.y * 1.01f,
                   Mathf.Min(maxVerticalSpeed, rb.velocity.z));
            }
            else
            {
                rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y * 1.01f,
                    Mathf.Min(maxVerticalSpeed, rb.velocity.z));
            }
            
        }
        else
        {
            // reduce velocity on x if not left/right touching ( ice patch )
            if (Input.touchCount == 0)
            {
                // Same damping on the ground without touching y. Keyboard input does not count as
                // a touch, so arrow-key steering is damped here every step.
                rb.velocity = new Vector3(rb.velocity.x / 1.4f, rb.velocity.y,
               Mathf.Min(maxVerticalSpeed, rb.velocity.z));
            } else
            {
                rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, Mathf.Min(maxVerticalSpeed, rb.velocity.z));
            }
        }

        //Input
        if (Input.GetKey(KeyCode.LeftArrow) && isSliding && !Global.Instance.raceEnded)
        {
            // Two calls per step offset the damping above. With horizontalSpeed 3, each call adds
            // 0.375, and x settles where x = x / 1.4 + 0.75, at about 2.6 rather than the cap of
            // 3.
            moveLeft();
            moveLeft();
        }
        if (Input.GetKey(KeyCode.RightArrow) && isSliding && !Global.Instance.raceEnded)
        {
            moveRight();
            moveRight();
        }

        // Any tap or single touch starts the race and hides the start prompt and the medal
        // targets.
        if (tapped || Input.touchCount == 1)
        {
            if (!Global.Instance.raceStarted)
            {
                Global.Instance.raceStarted = true;
                tapToStart.gameObject.SetActive(false);
                medalsTimeHolder.SetActive(false);
            }
        }

        // moving left or right by touching screen
        if (Input.touchCount == 1 && isSliding && !Global.Instance.raceEnded)
        {
            var touch = Input.GetTouch(0);
            // The screen is split in half: a touch left of centre steers left, and anything else
            // steers right. Touch input skips the damping, so it reaches the cap in eight steps.
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
            {
                if (touch.position.x < Screen.width / 2)
                {
                    moveLeft();
                }
                else
                {
                    moveRight();
                }
            }

        }

        if (tapped)
        {
            // Cleared only after the race-start check above has seen it. Before sliding, each tap
            // pushes the player forward with a random footstep sound.
            tapped = false;
            if(!isSliding)
            {
                moveForwards();
                SoundManager.Instance.PlayOnce("Footstep");
            }
        }
    }

    private void moveRight()
    {
        // Adds one eighth of horizontalSpeed per call, capped at +horizontalSpeed; moveLeft
        // mirrors this toward -horizontalSpeed.
        rb.velocity = new Vector3(Mathf.Min(rb.velocity.x + horizontalSpeed / 8f, horizontalSpeed), rb.velocity.y, rb.velocity.z);
    }

    private void moveLeft()
    {
        rb.velocity = new Vector3(Mathf.Max(rb.velocity.x - horizontalSpeed / 8f, -horizontalSpeed), rb.velocity.y, rb.velocity.z);
    }

    private void moveForwards()
    {
        // Default ForceMode.Force along z, applied once per tap.
        rb.AddForce(0, 0, 6f);
    }

    /// <summary>
    /// Stops the race, scores it, stores the best medal, logs analytics and pops in the result
    /// texts.
    /// </summary>
    private void endRace() {
        Global.Instance.raceEnded = true;
        raceCalculText.text = collectibleCount + " coins : - "+ timeToText(0.1f * collectibleCount);
        // Each coin removes 0.1 s. For example, a 65.5 s run with 12 coins scores 64.3 s.
        float raceFinalTime = raceTime - collectibleCount * 0.1f;
        raceFinalText.text = timeToText(raceFinalTime);

        string level = PlayerPrefs.GetString("level");
        // Read before the loop so the analytics event can compare the old and new medal; Unity
        // returns 0 for a missing key.
        int oldMedal= PlayerPrefs.GetInt("level"+ level);

        medalEarned.text = string.Empty;
        if (level != "endless" && level != "random")
        {
            // Checks all four thresholds in turn, so every threshold the final time meets is
            // processed, and a later index overwrites the text and images set by an earlier one.
            for (int i = 0; i < 4; i++)
            {
                if (raceFinalTime <= Global.Instance.medalsTime[int.Parse(level) - 1][i])
                {
                    // The stored medal (1 bronze to 4 platinum) only rises. It is written when no
                    // entry exists or the entry is below i + 1.
                    if (PlayerPrefs.HasKey("level" + level))
                    {
                        //at the beginning not all levels will exist in the prefs so need to create them
                        if (PlayerPrefs.GetInt("level" + level) < i + 1)
                        {
                            PlayerPrefs.SetInt("level" + level, i + 1);
                        }
                    }
                    else
                    {
                        PlayerPrefs.SetInt("level" + level,i + 1);
                    }

                    // Each case from silver up hides the lower images, so after the loop at most
                    // one medal image is active.
                    switch (i)
                    {
                        case 0:
                            medalEarned.text = "Congratulations!";
                            bronzeMedalImage.gameObject.SetActive(true);
                            SoundManager.Instance.PlayOnce("Coin");
                            break;
                        case 1:
                            medalEarned.text = "Congratulations!";
                            bronzeMedalImage.gameObject.SetActive(false);
                            silverMedalImage.gameObject.SetActive(true);
                            break;
                        case 2:
                            medalEarned.text = "Congratulations!";
                            bronzeMedalImage.gameObject.SetActive(false);
                            silverMedalImage.gameObject.SetActive(false);
                            goldMedalImage.gameObject.SetActive(true);
                            break;
                        case 3:
                            medalEarned.text = "Unbelievable!";
                            bronzeMedalImage.gameObject.SetActive(false);
                            silverMedalImage.gameObject.SetActive(false);
                            goldMedalImage.gameObject.SetActive(false);
                            platinumMedalImage.gameObject.SetActive(true);
                            break;
                        default:
                            medalEarned.text = string.Empty;
                            break;
                    }
                }
            }
        }

        // Analytics gets the raw clock, not the coin-adjusted time.
        int minute = (int)(raceTime / 60);
        int seconde = (int)(raceTime - 60 * minute);
        int ms = (int)((raceTime - 60 * minute - seconde) * 100);

        AmplitudeHelper.Instance.LogEvent("End race info", new Dictionary<string, object>() {
            {"min", minute },
            {"sec", seconde  },
            {"ms", ms },
            {"time", minute.ToString("00") + ":" + seconde.ToString("00") + ":" + ms.ToString("00") },
            {"previous medal", string.Empty + oldMedal},
            {"new medal", string.Empty + PlayerPrefs.GetInt("level" + level)},
        });

        raceCalculText.gameObject.SetActive(true);
        raceFinalText.gameObject.SetActive(true);
        medalEarned.gameObject.SetActive(true);

        // Each result element is shrunk to zero, then tweened back to its stored scale with a
        // delay: 0.1 s for the breakdown, 0.2 s for the final time, 0.35 s for the medal and 0.5 s
        // for the message.
        Vector3 initialScale = raceCalculText.gameObject.transform.localScale;
        raceCalculText.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
        DOVirtual.DelayedCall(0.1f, () => raceCalculText.gameObject.transform.DOScale(initialScale, 0.2f).SetEase(Ease.OutBack));

        Vector3 finalTextScale = raceFinalText.gameObject.transform.localScale;
        raceFinalText.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
        DOVirtual.DelayedCall(0.2f, () => raceFinalText.gameObject.transform.DOScale(finalTextScale, 0.2f).SetEase(Ease.OutBack));

        // Only the medal image left active by the loop gets the pop-in.
        if (bronzeMedalImage.gameObject.activeInHierarchy)
        {
            Vector3 bronzeScale = bronzeMedalImage.gameObject.transform.localScale;
            bronzeMedalImage.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            DOVirtual.DelayedCall(0.35f, () => bronzeMedalImage.gameObject.transform.DOScale(bronzeScale, 0.8f).SetEase(Ease.OutBack));
        }
        if (silverMedalImage.gameObject.activeInHierarchy)
        {
            Vector3 silverScale = silverMedalImage.gameObject.transform.localScale;
            silverMedalImage.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            DOVirtual.DelayedCall(0.35f, () => silverMedalImage.gameObject.transform.DOScale(silverScale, 0.8f).SetEase(Ease.OutBack));
        }
        if (goldMedalImage.gameObject.activeInHierarchy)
        {
            Vector3 goldScale = goldMedalImage.gameObject.transform.localScale;
            goldMedalImage.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            DOVirtual.DelayedCall(0.35f, () => goldMedalImage.gameObject.transform.DOScale(goldScale, 0.8f).SetEase(Ease.OutBack));
        }
        if (platinumMedalImage.gameObject.activeInHierarchy)
        {
            Vector3 platinumScale = platinumMedalImage.gameObject.transform.localScale;
            platinumMedalImage.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
            DOVirtual.DelayedCall(0.35f, () => platinumMedalImage.gameObject.transform.DOScale(platinumScale, 0.8f).SetEase(Ease.OutBack));
        }

        Vector3 medalTextScale = medalEarned.gameObject.transform.localScale;
        medalEarned.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
        DOVirtual.DelayedCall(0.5f, () => medalEarned.gameObject.transform.DOScale(medalTextScale, 0.2f).SetEase(Ease.OutBack));
        uicontroller.EndGame();
    }

    private string timeToText(float time)
    {
        // The last field is hundredths, truncated. For example, 75.456 gives 1 minute, 15 seconds
        // and 45, shown as "01:15:45".
        int minute = (int)(time / 60);
        int seconde = (int)(time - 60 * minute);
        int ms = (int)((time - 60 * minute - seconde )* 100);

        return minute.ToString("00") + ":" + seconde.ToString("00") + ":" + ms.ToString("00");
    }

    //trigger of the player for animations, speed boost ..
    void OnTriggerEnter(Collider collider)
    {
        GameObject obj = collider.gameObject;
        switch (obj.tag)
        {
            case "SlidingBox":
                // Tilts the player 135° on x relative to its current rotation and turns the camera
                // holder to an absolute 60°. isSliding then enables steering and FOV changes.
                animator.SetTrigger("StartRace");
                transform.DORotate(new Vector3(135,0,0),1f).SetRelative();
                camHolder.transform.DORotate(new Vector3(60, 0, 0),1f);
                SoundManager.Instance.PlayOnce("Launch");
                isSliding = true;
                break;

            case "Boost":
                SoundManager.Instance.PlayOnce("Boost");
                // With boostingValue 4 and a start limit of 20, the limit becomes 80, forward
                // speed is set to 80, and a force of (0, -6400, 640) is added.
                maxVerticalSpeed = boostingValue * startingMaxVerticalSpeed;
                boostCooldown = boostReloadTime;
                rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, maxVerticalSpeed);
                rb.AddForce(0f, -maxVerticalSpeed * 80, maxVerticalSpeed * 8);
                isBoosting = true;
                break;

            // when player is back on ground
            case "GroundCheck":
                // Landing restores the grounded physics branch, resumes the slide loop if sliding,
                // and attaches a new trail.
                isGrounded = true;
                if (isSliding)
                {
                    SoundManager.Instance.LoopMusic("SnowSlide");
                }
                createTrail();
                break;

            // if the player hit the end game tigger
            case "EndCheck":
                endRace();
                break;
            // detache camera from player to fly away when the race is ended
            case "RemoveCam":
                camHolder.transform.SetParent(null);
                // The camera moves to a world point derived from velocity (SetRelative(false)) and
                // keeps looking at the player through a zero-delay loop that ends with the player.
                cam.transform.DOMove(rb.velocity / 3f + new Vector3(0f, 5f, 0f), 7f).SetRelative(false).SetEase(Ease.OutExpo);
                DOVirtual.DelayedCall(0.1f,() => DOVirtual.DelayedCall(0f, () => { cam.transform.LookAt(gameObject.transform); }).SetLoops(-1).SetLink(gameObject));
                // After 1.8 s the body is stopped and made kinematic, so physics no longer moves
                // it.
                DOVirtual.DelayedCall(1.8f, () => { rb.velocity =new Vector3(0f,0f,0f); rb.isKinematic = true; });
                break;
            // increase coin count on touch, play coin sound 
            case "Collectible":
                collectibleCount++;
                SoundManager.Instance.PlayOnce("Coin");
                // The coin object is destroyed, so its trigger cannot count twice.
                Destroy(obj);

                break;

        }
    }

    void OnTriggerExit(Collider collider)
    {
        GameObject obj = collider.gameObject;
        switch (obj.tag)
        {
            // when player off ground
            case "GroundCheck":
                // The player only counts as airborne when its height relative to the trigger is
                // above -104 and its own y is not between -107 and -106.
                if(transform.position.y -obj.transform.position.y > -104)
                {
                    if(!(transform.position.y<-106 && transform.position.y>-107))
                    {
                        // Leaving the ground drops the trail into the world, switches FixedUpdate
                        // to the airborne branch and pauses the slide loop.
                        removeTrail();
                        isGrounded = false;
                        if (isSliding)
                        {
                            SoundManager.Instance.StopLoop("SnowSlide");
                        }
                    }

                }


                break;
        }

    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject obj = collision.gameObject;
        switch (obj.tag)
        {
            case "SnowPile":
                SoundManager.Instance.PlayOnce("SnowPileImpact");
                Destroy(obj);
                // Keeps the direction but halves the speed; for example, a magnitude of 20 drops
                // to 10.
                rb.velocity = Vector3.ClampMagnitude(rb.velocity, rb.velocity.magnitude / 2);
                numberOfSnowPilesHit++;
                break;
            case "Wall":
                // Walls and other obstacles are only counted and do not change speed.
                numberOfWallsHit++;
                break;
            default:
                numberOfObstaclesHit++;
                break;
        }
    }

}
