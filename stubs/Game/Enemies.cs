// Stand-in for the game's enemies: Battle.Enemies.Enemy (types, starting and max health), the global
// BarricadeEnemy, and Battle.Enemies.Behaviours.ScaleHealthAndDamageByAct (per-act health).
using System;
using UnityEngine;

namespace Battle.Enemies
{
    public class Enemy : MonoBehaviour
    {
        [Flags]
        public enum EnemyType { Melee = 1, Boss = 4 }

        public EnemyType enemyTypes;
        public float StartingHealth;
        public float StartingHealthFirstCruciball;
        public float maxHealth;
        public float CurrentHealth;

        public bool Alive => CurrentHealth > 0 && gameObject.activeInHierarchy;

        // Spawned into a battle at full health.
        public void Spawn(float health)
        {
            maxHealth = CurrentHealth = health;
        }

        public void TakeDamage(float amount)
        {
            if (CurrentHealth <= 0) return;
            CurrentHealth = Mathf.Max(0, CurrentHealth - amount);
            if (CurrentHealth > 0) return;
            gameObject.SetActive(false);
            Destroy(gameObject);
            var battle = FindObjectOfType<BattleController>();
            if (battle != null) battle.EnemyDied();
        }
    }

    namespace Behaviours
    {
        public class ScaleHealthAndDamageByAct : MonoBehaviour
        {
            public float act1Health, act1CruciballHealth, act2Health, act2CruciballHealth;
            public float act3Health, act3CruciballHealth, act4Health, act4CruciballHealth;

            public void Set(int act, float health, float cruciballHealth)
            {
                switch (act)
                {
                    case 1: act1Health = health; act1CruciballHealth = cruciballHealth; break;
                    case 2: act2Health = health; act2CruciballHealth = cruciballHealth; break;
                    case 3: act3Health = health; act3CruciballHealth = cruciballHealth; break;
                    case 4: act4Health = health; act4CruciballHealth = cruciballHealth; break;
                }
            }
        }
    }
}

public class BarricadeEnemy : Battle.Enemies.Enemy { }
