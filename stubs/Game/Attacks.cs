// Stand-in for the game's Battle.Attacks: the orb's attack (damage per peg), the AttackManager that
// deals a landed shot's damage (Attack is patched; _attack and _currentAttackData are read by name),
// and BombLob, the thrown bomb.
using System.Runtime.CompilerServices;
using Battle.Enemies;
using UnityEngine;

namespace Battle.Attacks
{
    // The orb: damage per peg, and per peg once a crit was hit.
    public class Attack
    {
        public float damagePerPeg;
        public float critDamagePerPeg;

        public Attack(float damage, float critDamage) { damagePerPeg = damage; critDamagePerPeg = critDamage; }

        public long GetModifiedDamagePerPeg(int critCount, bool forDisplay)
            => (long)Mathf.Round(critCount > 0 ? critDamagePerPeg : damagePerPeg);
    }

    // What a landed shot attacks with, copied from the battle's counters.
    public class AttackData
    {
        public int PegMultipliersTally;
        public float DmgMult;
        public long DmgBonus;
        public int CriticalHitCount;
    }

    public class AttackManager : MonoBehaviour
    {
        public bool isHeal;
        public BattleController battle;
        private Attack _attack;
        private AttackData _currentAttackData;

        public void SetOrb(Attack attack, bool heal) { _attack = attack; isHeal = heal; }

        // The one damage rule: per-peg damage x pegs x multiplier + bonus.
        public long GetCurrentDamage(int pegTally, float multiplier, long bonus, int critCount, bool forDisplay)
        {
            if (_attack == null) return 0;
            return (long)System.Math.Round((double)_attack.GetModifiedDamagePerPeg(critCount, forDisplay) * pegTally * multiplier) + bonus;
        }

        // Peglin's attack after the ball has landed: a hit on the front enemy, or a heal.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Attack()
        {
            _currentAttackData = new AttackData {
                PegMultipliersTally = battle.PegTally,
                DmgMult = battle.DamageMultiplier,
                DmgBonus = battle.DamageBonus,
                CriticalHitCount = BattleController.criticalHitCount,
            };
            var d = _currentAttackData;
            long damage = GetCurrentDamage(d.PegMultipliersTally, d.DmgMult, d.DmgBonus, d.CriticalHitCount, false);
            if (isHeal) battle.PlayerHealthController.Heal(damage);
            else
            {
                var enemy = battle.FrontEnemy();
                if (enemy != null) enemy.TakeDamage(damage);
            }
        }
    }

    // A thrown bomb: it flies from Peglin to its enemy, lands and goes off, plays "explode", then is gone.
    public class BombLob : MonoBehaviour
    {
        public const float FlightSeconds = 0.5f;
        public const float ExplodeSeconds = 0.3f;

        public bool rigged;
        private BattleController _battle;
        private Vector3 _from, _to;
        private float _age;
        private bool _hit;

        public Enemy Target { get; private set; }

        public void Launch(BattleController battle, Enemy target)
        {
            _battle = battle;
            Target = target;
            _from = _to = transform.position;
        }

        private void Update()
        {
            if (_battle == null) return;
            _age += Time.deltaTime;
            if (Target != null) _to = Target.transform.position;
            transform.position = Vector3.Lerp(_from, _to, Mathf.Min(1f, _age / FlightSeconds));
            if (!_hit && _age >= FlightSeconds)
            {
                _hit = true;
                _battle.BombLanded(this);
                var animator = GetComponent<Animator>();
                if (animator != null) animator.Play(Animator.StringToHash("explode"), 0, 0f);
                var audio = GetComponent<AudioSource>();
                if (audio != null) audio.Play();
            }
            if (_hit && _age >= FlightSeconds + ExplodeSeconds)
            {
                _battle = null;
                Destroy(gameObject);
            }
        }
    }
}
