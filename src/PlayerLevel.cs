using UnityEngine;
public class PlayerLevel : MonoBehaviour
{   

    /// <summary>
    /// The first level to start (the local player's, offline). Every player keeps its own level:
    /// the server holds one per player.
    /// </summary>
    public static PlayerLevel Instance { get; private set; }

    [SerializeField] float currentXP = 0.0f;
    public int currentLevel = 1;
    [SerializeField] AnimationCurve xpCurve;
    public System.Action<float,float,float> OnXPChanged;
    public System.Action<int> OnLevelUp;

    void Start()
    {
        if (Instance == null)
            Instance = this;
    }
    
    public void AddXP(float _amount)
    {

        currentXP += _amount;

        // XP needed comes from the curve at the current level.
        float xpNeeded = xpCurve.Evaluate(currentLevel);

        //while to make sure that we gain xp more than just leveling up (can level up many times with one add)
        while (currentXP >= xpNeeded)
        {
            
            // With 1 needing 100 and 2 needing 150, adding 180 from 0 leaves 80 of 150 at level 2.
            currentXP -= xpNeeded;
            LevelUp();
            xpNeeded = xpCurve.Evaluate(currentLevel);
        }

        // Sent after all level-ups, with the remainder, the new requirement and the amount added.
        OnXPChanged?.Invoke(currentXP,xpNeeded,_amount);
        
    }

    private void LevelUp()
    {   
        currentLevel++;
        AudioManager.instance?.PlaySound("Level_Up", gameObject);

        OnLevelUp?.Invoke(currentLevel);

        Player_Perf_Tracker.UpdatePerf(currentLevel, Player_Perf_Tracker.Perf.LEVEL);
    }

    public float GetXP()
    {
        return currentXP;
    }
}
