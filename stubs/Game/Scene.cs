// Stand-in for the game's battle scene pieces: the global PachinkoBall (the shot), TooltipManager
// and RelicTooltip, Battle.EnemyInfoManager (the enemy scroll) and
// PeglinUtils.Locators.UpcomingEnemyViewLocator.
using System;
using Battle;
using UnityEngine;
using UnityEngine.UI;

public class PachinkoBall : MonoBehaviour
{
    public static event Action<Vector2> OnShotFired;

    private BattleController _battle;

    public void Launch(BattleController battle, Vector2 aim)
    {
        _battle = battle;
        OnShotFired?.Invoke(aim);
    }

    // The ball's physics: a peg struck, a multiplier or bonus peg, the floor.
    public void HitPeg(bool crit) => _battle.PegHit(crit);
    public void HitMultiplier(float factor) => _battle.MultiplyDamage(factor);
    public void HitBonus(int bonus) => _battle.AddDamageBonus(bonus);
    public void Land() => _battle.BallLanded(this);
}

public class TooltipManager : MonoBehaviour { }

public class RelicTooltip : MonoBehaviour { }

namespace Battle
{
    public class EnemyInfoManager : MonoBehaviour
    {
        public Animator _scrollAnim;
        public Image _mask;
    }
}

namespace PeglinUtils.Locators
{
    public class UpcomingEnemyViewLocator : MonoBehaviour { }
}
