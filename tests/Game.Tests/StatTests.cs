/*
 * Builds a player with base health 100 and an XP curve that asks 100 XP at level 1 and 150 at
 * level 2, then checks how modifiers combine and how XP gains raise the level and the levelled
 * stats.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>A player's stats: modifiers and the bonuses of a level-up.</summary>
    public class StatTests
    {
        /// <summary>
        /// Private fields are set by name, and LoadStats is called last, once the stat class and
        /// the player level are in place.
        /// </summary>
        static PlayerStats NewPlayer()
        {
            var go = new GameObject("Player");
            var level = go.AddComponent<PlayerLevel>();
            Scenes.Set(level, "xpCurve", new AnimationCurve(new Keyframe(1, 100), new Keyframe(2, 150)));
            var statClass = ScriptableObject.CreateInstance<StatClass_SO>();
            Scenes.Set(statClass, "health", 100f);
            statClass.levelStats = new List<StatType> { StatType.HEALTH };
            var stats = go.AddComponent<PlayerStats>();
            stats.statClass = statClass;
            Scenes.Set(stats, "playerLevel", level);
            stats.LoadStats();
            return stats;
        }

        [Fact]
        public void FlatModifiersAddBeforePercentModifiersMultiply()
        {
            Engine.Reset();
            var stats = NewPlayer();
            var flat = new StatModifier(StatType.HEALTH, 10, ModifierType.FLAT);
            var percent = new StatModifier(StatType.HEALTH, 30, ModifierType.PERCENT);
            stats.AddModifier(flat);
            stats.AddModifier(new StatModifier(StatType.HEALTH, 20, ModifierType.PERCENT));
            stats.AddModifier(percent);
            // Percents are summed before they apply: (100 + 10) × (1 + 0.20 + 0.30) = 165, not 110
            // × 1.2 × 1.3 = 171.6.
            Assert.Equal(165f, stats.GetValue(StatType.HEALTH), 3);

            stats.RemoveModifier(percent);
            // Without the 30%, 110 × 1.2 = 132; then without the flat 10, 100 × 1.2 = 120.
            Assert.Equal(132f, stats.GetValue(StatType.HEALTH), 3);
            stats.RemoveModifier(flat);
            Assert.Equal(120f, stats.GetValue(StatType.HEALTH), 3);
            // Only the instance that was added is removed, not a copy of it.
            stats.RemoveModifier(new StatModifier(flat));
            Assert.Equal(120f, stats.GetValue(StatType.HEALTH), 3);
        }

        [Fact]
        public void XpOverTheCurveLevelsUpAndRaisesLevelStats()
        {
            Engine.Reset();
            var stats = NewPlayer();
            var level = stats.GetLevel();

            level.AddXP(180);
            // Level 1 needs 100, so 180 XP leaves level 2 with 80 XP, and the level-up adds 5 to
            // the health of 100.
            Assert.Equal(2, level.currentLevel);
            Assert.Equal(80f, level.GetXP(), 3);
            Assert.Equal(105f, stats.GetValue(StatType.HEALTH), 3);

            // One gain can cross several levels; past the curve's last key the need stays 150.
            level.AddXP(300);
            // 80 + 300 = 380; level 2 spends 150 leaving 230, and level 3 spends 150 leaving 80,
            // so health gains two more 5s for 115.
            Assert.Equal(4, level.currentLevel);
            Assert.Equal(80f, level.GetXP(), 3);
            Assert.Equal(115f, stats.GetValue(StatType.HEALTH), 3);
        }
    }
}
