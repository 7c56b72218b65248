/*
 * A snapshot of the battle's damage inputs, read from private fields through Harmony field
 * references, together with the damage the game computes from them. ReadInputs fills the four
 * inputs, and SameInputs compares two snapshots' inputs. Calculate asks the stored attack for
 * damage per peg and the attack manager for the total.
 */
using Battle;
using Battle.Attacks;
using HarmonyLib;

namespace PeglinBalatroScore
{
    internal struct ShotDamage
    {
        /// <summary>
        /// The field references are built once for the type and then read the named private fields
        /// directly on each battle instance.
        /// </summary>
        private static readonly AccessTools.FieldRef<BattleController, int> PegTallyRef =
            AccessTools.FieldRefAccess<BattleController, int>("_pegMultiplierDamageTally");
        private static readonly AccessTools.FieldRef<BattleController, float> DamageMultiplierRef =
            AccessTools.FieldRefAccess<BattleController, float>("_damageMultiplier");
        private static readonly AccessTools.FieldRef<BattleController, int> DamageBonusRef =
            AccessTools.FieldRefAccess<BattleController, int>("_damageBonus");

        public int PegTally, CritCount;
        public float DamageMultiplier;
        public int DamageBonus;
        public long PerPeg, Total;

        /// <summary>
        /// Only the four inputs are compared, not PerPeg or Total, and the multiplier is compared
        /// exactly.
        /// </summary>
        public bool SameInputs(ShotDamage other)
        {
            return PegTally == other.PegTally
                && CritCount == other.CritCount
                && DamageMultiplier == other.DamageMultiplier
                && DamageBonus == other.DamageBonus;
        }

        public static ShotDamage ReadInputs(BattleController battle)
        {
            // The critical hit count comes from a static field, not from the given battle
            // instance.
            return new ShotDamage {
                PegTally = PegTallyRef(battle),
                CritCount = BattleController.criticalHitCount,
                DamageMultiplier = DamageMultiplierRef(battle),
                DamageBonus = DamageBonusRef(battle),
            };
        }

        public void Calculate(BattleController battle)
        {
            var attackManager = battle.attackManager;
            var stored = attackManager != null
                ? AttackRef(attackManager) : null;
            // With no attack manager or no stored attack, both results are zero.
            if (stored == null) { PerPeg = 0; Total = 0; return; }
            PerPeg = stored.GetModifiedDamagePerPeg(CritCount, false);
            Total = attackManager.GetCurrentDamage(PegTally, DamageMultiplier, DamageBonus, CritCount, false);
        }

        private static readonly AccessTools.FieldRef<AttackManager, Attack> AttackRef =
            AccessTools.FieldRefAccess<AttackManager, Attack>("_attack");
    }
}
