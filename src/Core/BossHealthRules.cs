/*
 * Picks the health figure that the score is measured against. Each spawn's max health switches to
 * its alternate starting value once the cruciball level reaches 10 for bosses or 6 for other
 * enemies. The target is the highest boss health, or the highest health of any spawn when no boss
 * has positive health.
 */
using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    public struct BossFightSpawn
    {
        public int Turn;
        public bool IsBoss;
        public float StartingHealth;
        public float StartingHealthFirstCruciball;

        public BossFightSpawn(int turn, bool isBoss, float startingHealth, float startingHealthFirstCruciball)
        {
            Turn = turn;
            IsBoss = isBoss;
            StartingHealth = startingHealth;
            StartingHealthFirstCruciball = startingHealthFirstCruciball;
        }
    }

    public static class BossHealthRules
    {
        public const int ImprovedBossHealthCruciball = 10;
        public const int ImprovedEnemyHealthCruciball = 6;

        public static float MaxHealth(BossFightSpawn spawn, int cruciballLevel)
        {
            int threshold = spawn.IsBoss ? ImprovedBossHealthCruciball : ImprovedEnemyHealthCruciball;
            // At level 9 a boss still uses StartingHealth and at level 10 it uses
            // StartingHealthFirstCruciball, while an ordinary enemy switches at level 6.
            return cruciballLevel < threshold ? spawn.StartingHealth : spawn.StartingHealthFirstCruciball;
        }

        public static long TargetHealth(IList<BossFightSpawn> spawns, int cruciballLevel)
        {
            float bossHealth = 0f;
            float anyHealth = 0f;
            foreach (var spawn in spawns)
            {
                float health = MaxHealth(spawn, cruciballLevel);
                anyHealth = Math.Max(anyHealth, health);
                if (spawn.IsBoss) bossHealth = Math.Max(bossHealth, health);
            }
            float target = bossHealth > 0f ? bossHealth : anyHealth;
            // An empty list, or one with no positive health, gives 0, and the negated comparison
            // sends NaN to 0 as well. Ceiling rounds up, so 250.2 becomes 251.
            if (!(target > 0f)) return 0L;
            return (long)Math.Ceiling(target);
        }
    }
}
