/*
 * Keeps process-wide static counters for a set of player performance categories, read back through
 * GetPerf and changed through UpdatePerf.
 */
using UnityEngine;

public class Player_Perf_Tracker
{
    public enum Perf
    {
        KILLS,
        PUPPET,
        ACC,
        LEVEL,
        AREA,
        CHEST
    }

    static int kills = 0;
    static int puppet = 0;
    static int acc = 0;
    static int level = 0;
    static int area = 0;
    static int chest = 0;
    public static int GetPerf(Perf perf)
    {
        switch (perf)
        {
            case Perf.KILLS: return kills;
            case Perf.PUPPET: return puppet;
            case Perf.ACC: return acc;
            case Perf.LEVEL: return level;
            case Perf.AREA: return area;
            case Perf.CHEST: return chest;
        }

        // Reached only for a Perf value outside the declared cases, such as a cast integer.
        return 0;
    }

    /// <summary>
    /// KILLS, PUPPET, LEVEL and CHEST add one and ignore value; ACC and AREA are overwritten with
    /// value.
    /// </summary>
    public static void UpdatePerf(int value, Perf perf)
    {
        switch (perf)
        {
            case Perf.KILLS: kills++; break;
            case Perf.PUPPET: puppet++; break;
            case Perf.ACC: acc = value; break;
            case Perf.LEVEL: level++; break;
            case Perf.AREA: area = value; break;
            case Perf.CHEST: chest++; break;

        }
    }
}
