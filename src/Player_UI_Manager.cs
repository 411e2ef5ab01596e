/*
 * Drives the local player's HUD. Start finds sibling objects under the parent (Player,
 * Player_Spectate), the GameLoop_Manager and its Zone child, and the weapon, then subscribes
 * handlers to their delegates. After that, the handlers resize the health, dash and ammo bars,
 * drive the damage-direction shader, show the zone countdown and open the win or loss letter.
 * Start therefore needs that hierarchy in place, and the results handlers unsubscribe themselves
 * so each letter opens once.
 */
using System;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using Online.Client;
using Online.Shared.Game;
using TMPro;
using Online.Shared;
using Loot;

public class Player_UI_Manager : TeamColorObserver
{
    /// <summary>
    /// 3 is the resting value. Directional damage sets it to 0.9, and Update climbs back at half
    /// speed, which takes (3 − 0.9) / 0.5 = 4.2 seconds.
    /// </summary>
    float timerDamage = 3f;

    [Header("Health")]
    [SerializeField] private RectTransform healthBar;
    [SerializeField] private RectTransform healthBarBG;

    [Header("Feedback")]
    [SerializeField] private Image damageFeedBack;
    /// <summary>
    /// This differs from damageFeedBack only by case. damageFeedBack gets its alpha from missing
    /// health, while this one's material receives the hit timer, angle and color.
    /// </summary>
    [SerializeField] private Image damageFeedback;

    [Header("Ammo")]
    [SerializeField] private Image ammoBar;
    [SerializeField] private RectTransform ammoBarBG;

    [Header("Dash")]
    [SerializeField] private RectTransform dashBar;
    [SerializeField] private RectTransform dashBarBG;

    [Header("Zone")]
    [SerializeField] private GameObject zoneIndication;
    [SerializeField] private Animator zoneAnim = null;
    [SerializeField] private TMP_Text zoneTimer;
    
    [Header("Results")]
    [SerializeField] private GameObject winUI;
    [SerializeField] private GameObject looseUI;
    [SerializeField] private Player_Perf_Tracker perfTracker;

    [SerializeField] private Sprite[] imagesResult = new Sprite[2];

    Player_Health playerHealth;

    [SerializeField] private GameObject resultUI;
    [SerializeField] private TMP_Text resultText;
    [SerializeField] private TMP_Text resultNameText;

    [Header("Other")]
    [SerializeField] private Transform model;

    [SerializeField] private TMP_Text nickname;
    [SerializeField] private TMP_Text spectatorNickname;

    [SerializeField] private Image playerIcon;
    [SerializeField] private Sprite[] spriteIcon;
    [SerializeField] private Sprite[] spriteMask;

    void Start()
    {
        if (NetworkClient.GetInstance().GetState() != NetworkClient.ClientState.DISCONNECTED)
        {
            // The ID's parity picks one of two icon and mask pairs: even IDs use index 0, odd IDs
            // index 1.
            int iconID = NetworkClient.GetInstance().GetID() % 2 ;
            playerIcon.sprite = spriteIcon[iconID];
            playerIcon.transform.GetChild(0).GetComponent<Image>().sprite = spriteMask[iconID];
            playerIcon.transform.GetChild(0).GetComponent<Image>().color = TeamColorManager.instance.playerColor;
        }
        else
        {
            // Offline, only the mask is tinted with the player color.
            playerIcon.transform.GetChild(0).GetComponent<Image>().color = TeamColorManager.instance.playerColor;
        }
        transform.parent.Find("Player_Spectate").GetComponent<Player_Spectate>().updateNicknameDelegate += ChangeSpectatorNickname;

        string myNickname = NetworkClient.GetInstance()?.GetNickname();
        nickname.text = myNickname;

        playerHealth = transform.parent.Find("Player").GetComponent<Player_Health>();
        playerHealth.healthDelegate += UpdateHealthBar;
        playerHealth.dieDelegate += ShowLoose;
        // This is a plain assignment, so this handler replaces any earlier dash listener. The zone
        // timer below is assigned the same way; the zone indication is added, since each
        // Player_Health has already subscribed DisableRespawn to it.
        transform.parent.Find("Player").GetComponent<Player_Movement>().updateDashDelegate = UpdateDashBar;

        // Without a GameLoop_Manager in the scene, neither the win screen nor the zone HUD is
        // wired.
        if (GameObject.Find("GameLoop_Manager") != null)
        {
            GameObject.Find("GameLoop_Manager").GetComponent<GameLoop_Manager>().gameOverDelegate += this.ShowWin;
            
            Zone_Manager zoneManager = GameObject.Find("GameLoop_Manager").transform.Find("Zone").GetComponent<Zone_Manager>();
            zoneManager.zoneTimerDelegate = UpdateTimer;
            zoneManager.indicationDelegate += ShowZoneIndication;
        }

        // ajouter un listenner pour la mouse ammo
        // The local player's weapon, in this HUD's prefab: the scene also holds the other players' weapons.
        WeaponController_Online weaponController = transform.parent.GetComponentInChildren<WeaponController_Online>();
        if(weaponController != null)
        {
            // Image.fillAmount is clamped by Unity to 0..1.
            weaponController.onAmmoChanged += (current, max) => UpdateAmmoBar(current / max);
        }
    }

    private void ChangeSpectatorNickname(string name)
    {
        spectatorNickname.text = name;
    }

    /// <summary>
    /// Linear mapping from one range to another, with no clamping. For the dash bar, Remap(d, 1, 4,
    /// 1, 0) gives 1 at d = 1, 0.667 at d = 2 and 0 at d = 4. At d = 0 it gives 1.333, which is
    /// wider than the background.
    /// </summary>
    float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    void Update()
    {
        if (timerDamage < 3f)
        {
            timerDamage += Time.deltaTime * 0.5f;
            damageFeedback.material.SetFloat("_Timer", timerDamage);
            // The overshoot is clamped back to exactly 3 and resent, so the shader settles on the
            // resting value.
            if (timerDamage > 3f)
            {
                timerDamage = 3f;
                damageFeedback.material.SetFloat("_Timer", timerDamage);
            }
        }
    }

    void OnApplicationQuit()
    {
        // Leaves the material with _Timer at 10 when the application quits.
        damageFeedback.material.SetFloat("_Timer", 10f);
    }

    void UpdateDashBar(int decrement)
    {
        dashBar.sizeDelta = new Vector2(dashBarBG.sizeDelta.x * Remap(decrement, 1, 4, 1, 0), dashBarBG.sizeDelta.y);
    }

    void UpdateHealthBar(float _amount, Vector3 dir, Color color)
    {
        // The bar width scales the background width by the health fraction. The overlay alpha is 1
        // − amount, so full health gives 0 and half health gives 0.5.
        healthBar.sizeDelta = new Vector2(healthBarBG.sizeDelta.x * _amount, healthBarBG.sizeDelta.y);
        damageFeedBack.color = new Vector4(1f, 1f, 1f, (1f - _amount));

        // A zero direction updates only the bar and overlay, with no directional hit indicator.
        if (dir != Vector3.zero)
        {
            timerDamage = 0.9f;

            // Signed angle from the model's forward (x, z) to the hit direction, with dir's x and
            // y used as the plane components. For forward (0, 0, 1), dir (0, 1, 0) gives 0 and dir
            // (1, 0, 0) gives π/2, sent to the shader as −π/2.
            float angle = Mathf.Atan2(dir.x * model.forward.z - dir.y * model.forward.x, dir.x * model.forward.x + dir.y * model.forward.z);
            damageFeedback.material.SetFloat("_Angle", -angle);

            color = new Color(color.r, color.g, color.b, 0.7f);
            damageFeedback.material.SetColor("_ColorPaint", color);
        }
    }

    void UpdateAmmoBar(float _amount)
    {
        ammoBar.fillAmount = _amount;
    }
    
    [ContextMenu("GoogooGaga")]
    void TookDamage()
    {
    }
    
    void UpdateTimer(float _timer)
    {
        // Zone_Manager feeds both the preparation and closing timers here, so Close is set in the
        // last 10 seconds of either.
        if (_timer <= 10f)
        {
            zoneAnim?.SetBool("Close", true);
        }
        if (_timer >= 0)
        {
            // Example: 75.4 gives 1 minute and 15 seconds, shown as "01:15".
            int minutes = Mathf.FloorToInt(_timer / 60);
            int seconds = Mathf.FloorToInt(_timer % 60);
            zoneTimer.text = string.Format("{0:00}:{1:00}", minutes, seconds);
        }
        else
        {
            // The closing timer is decremented before it is sent, so its last report is negative
            // and shows the end message.
            zoneAnim?.SetBool("Close", false);
            zoneTimer.text = "Time is up!";
        }
    }

    void ShowZoneIndication()
    {
        zoneIndication.SetActive(true);
    }

    public void ChangePerfUI()
    {
        resultNameText.text = NetworkClient.GetInstance()?.GetNickname();
        
        // The placeholders are replaced in the text itself, so only the first call fills them and
        // later calls find none left.
        string text = resultText.text;
        text = text.Replace("[Kills]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.KILLS).ToString());
        text = text.Replace("[Puppet]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.PUPPET).ToString());
        text = text.Replace("[Acc]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.ACC).ToString());
        text = text.Replace("[Lvl]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.LEVEL).ToString());
        text = text.Replace("[Paint]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.AREA).ToString());
        text = text.Replace("[Chest]", Player_Perf_Tracker.GetPerf(Player_Perf_Tracker.Perf.CHEST).ToString());
        resultText.text = text;
    }

    [ContextMenu("Win")]
    void WinDebug()
    {
        // Context-menu preview of the win letter, using the same half time scale that the game
        // loop's game over sets.
        Time.timeScale = 0.5f;

        ChangePerfUI();

        resultUI.SetActive(true);
        // Index 0 of imagesResult is the win letter; ShowLoose uses index 1.
        resultUI.transform.Find("Letter").Find("Result").GetComponent<Image>().sprite = imagesResult[0];
        resultUI.GetComponent<Animator>().SetTrigger("Letter");
    }

    void ShowWin()
    {
        ChangePerfUI();
        
        Cursor.lockState = CursorLockMode.None;
        // Unsubscribes so a later game over does not reopen the letter.
        GameObject.Find("GameLoop_Manager").GetComponent<GameLoop_Manager>().gameOverDelegate -= this.ShowWin;

        // A dead player gets no win letter here; that player's loss letter comes from ShowLoose
        // through dieDelegate.
        if (!playerHealth.IsDead())
        {
            resultUI.SetActive(true);
            resultUI.transform.Find("Spectate").gameObject.SetActive(false);
            resultUI.transform.Find("Letter").Find("Result").GetComponent<Image>().sprite = imagesResult[0];
            resultUI.GetComponent<Animator>().SetTrigger("Letter");
        }
    }

    void ShowLoose()
    {
        ChangePerfUI();

        Cursor.lockState = CursorLockMode.None;
        if (GameObject.Find("GameLoop_Manager") != null)
            GameObject.Find("GameLoop_Manager").GetComponent<GameLoop_Manager>().gameOverDelegate -= this.ShowWin;
        // Unsubscribes so the loss letter opens once.
        transform.parent.Find("Player").GetComponent<Player_Health>().dieDelegate -= this.ShowLoose;

        resultUI.SetActive(true);
        resultUI.transform.Find("Letter").Find("Result").GetComponent<Image>().sprite = imagesResult[1];
        resultUI.GetComponent<Animator>().SetTrigger("Letter");
    }
    protected override void OnColorUpdated(Color newColor)
    {
        // Alpha is forced to full, so the team color is never see-through on the bar.
        newColor.a = 1;
        // ajout verif nullref pour pas cass√© gameplay loop et arena
        if (ammoBar != null)
        {
            ammoBar.GetComponent<Image>().color = newColor;
        }
    }
}
