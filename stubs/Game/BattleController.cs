// Stand-in for the game's Battle.BattleController (the battle's conductor: shot counters, the attack,
// bombs, the battle's start and end) and its player health. The mod patches OnEnable,
// DamageEnemyWithBomb and OnBombDeath and reads the private fields below by name.
using System;
using System.Runtime.CompilerServices;
using Battle.Attacks;
using Battle.Enemies;
using UnityEngine;

namespace Battle
{
    public class PlayerHealthController
    {
        public float MaxHealth;
        public float CurrentHealth;
        public BattleController Battle;

        public void Heal(float amount) => CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + Mathf.Max(0, amount));

        public void TakeDamage(float amount)
        {
            if (CurrentHealth <= 0) return;
            CurrentHealth = Mathf.Max(0, CurrentHealth - amount);
            if (CurrentHealth <= 0 && Battle != null) Battle.PlayerDied();
        }
    }

    public class BattleController : MonoBehaviour
    {
        public enum BattleState { Idle, AwaitingShot, Shooting, StubBattle, Attacking, Won, GameOver }

        public static bool BattleActive;
        public static BattleState CurrentBattleState = BattleState.Idle;
        public static bool IsBossBattle;
        public static int criticalHitCount;
        public static event Action OnShotComplete;
        public static event Action OnBattleEnded;
        public static event Action OnBattleStarted;

        // Seconds of game time between the ball landing and Peglin's attack, and between bombs.
        public const float AttackDelay = 0.5f;
        public const float ThrowInterval = 0.25f;

        public AttackManager attackManager;
        public PlayerHealthController PlayerHealthController;
        public bool bossBattle;

        // The shot's counters: pegs hit (with their multipliers), the multiplier and the bonus.
        private int _pegMultiplierDamageTally;
        private float _damageMultiplier = 1f;
        private int _damageBonus;
        private Transform _playerTransform;
        private GameObject _tossableBombPrefab;
        private GameObject _tossableRiggedBombPrefab;
        private int _bombsToThrowRegular;
        private int _bombsToThrowRigged;
        private long _bombDamage;
        private float _nextThrow;
        private float _attackAt = -1f;
        private int _flyingRegular, _flyingRigged;
        private PachinkoBall _ball;

        // The scene's serialised references, set while the scene is loaded (before it is enabled).
        public void Wire(Transform player, GameObject bombPrefab, GameObject riggedBombPrefab)
        {
            _playerTransform = player;
            _tossableBombPrefab = bombPrefab;
            _tossableRiggedBombPrefab = riggedBombPrefab;
        }

        public PachinkoBall Ball => _ball;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnable()
        {
            IsBossBattle = bossBattle;
            BattleActive = true;
            criticalHitCount = 0;
            CurrentBattleState = BattleState.AwaitingShot;
            OnBattleStarted?.Invoke();
        }

        // The player lets the ball go.
        public PachinkoBall Shoot(Vector2 aim)
        {
            if (!BattleActive || CurrentBattleState != BattleState.AwaitingShot || BombsBusy) return null;
            CurrentBattleState = BattleState.Shooting;
            var go = new GameObject("PachinkoBall");
            go.transform.position = new Vector3(0, 2, 0);
            _ball = go.AddComponent<PachinkoBall>();
            _ball.Launch(this, aim);
            return _ball;
        }

        // Peg hits, multipliers and bonuses feed the shot's counters.
        public void PegHit(bool crit)
        {
            _pegMultiplierDamageTally++;
            if (crit) criticalHitCount++;
        }
        public void MultiplyDamage(float factor) => _damageMultiplier *= factor;
        public void AddDamageBonus(int bonus) => _damageBonus += bonus;

        // The ball fell out of the board: the shot is complete and Peglin's attack follows.
        public void BallLanded(PachinkoBall ball)
        {
            if (ball != _ball) return;
            _ball = null;
            Destroy(ball.gameObject);
            CurrentBattleState = BattleState.Attacking;
            _attackAt = Time.time + AttackDelay;
            OnShotComplete?.Invoke();
        }

        // Peglin throws bombs: one leaves every throw interval; each stays counted until it lands.
        public void QueueBombs(int regular, int rigged, long damage)
        {
            if (!BattleActive) return;
            if (!BombsBusy) _nextThrow = Time.time + ThrowInterval;
            _bombsToThrowRegular += Math.Max(0, regular);
            _bombsToThrowRigged += Math.Max(0, rigged);
            _bombDamage = damage;
        }

        private void Update()
        {
            if (!BattleActive) return;
            if (_attackAt >= 0 && Time.time >= _attackAt)
            {
                _attackAt = -1f;
                if (attackManager != null) attackManager.Attack();
                _pegMultiplierDamageTally = 0;
                _damageMultiplier = 1f;
                _damageBonus = 0;
                criticalHitCount = 0;
                if (BattleActive) CurrentBattleState = BattleState.AwaitingShot;
            }
            int riggedLeft = _bombsToThrowRigged - _flyingRigged, regularLeft = _bombsToThrowRegular - _flyingRegular;
            if (riggedLeft + regularLeft > 0 && Time.time >= _nextThrow)
            {
                _nextThrow = Time.time + ThrowInterval;
                bool rigged = riggedLeft > 0;
                if (rigged) _flyingRigged++; else _flyingRegular++;
                var prefab = rigged ? _tossableRiggedBombPrefab : _tossableBombPrefab;
                var go = Instantiate(prefab, _playerTransform.position, Quaternion.identity);
                go.GetComponent<BombLob>().Launch(this, FrontEnemy());
            }
        }

        // The damage inputs the attack reads.
        public int PegTally => _pegMultiplierDamageTally;
        public float DamageMultiplier => _damageMultiplier;
        public int DamageBonus => _damageBonus;

        public Enemy FrontEnemy()
        {
            Enemy front = null;
            foreach (var e in FindObjectsOfType<Enemy>())
                if (e.Alive && (front == null || e.transform.position.x < front.transform.position.x)) front = e;
            return front;
        }

        // A bomb reaches its enemy: it is off the count, hits, and goes off.
        public void BombLanded(BombLob bomb)
        {
            if (!BattleActive) return;
            if (bomb.rigged) { _flyingRigged--; _bombsToThrowRigged--; }
            else { _flyingRegular--; _bombsToThrowRegular--; }
            var enemy = bomb.Target != null && bomb.Target.Alive ? bomb.Target : FrontEnemy();
            DamageEnemyWithBomb(bomb, enemy, _bombDamage);
            OnBombDeath();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DamageEnemyWithBomb(BombLob bomb, Enemy enemy, long damage)
        {
            if (enemy != null) enemy.TakeDamage(damage);
        }

        // A bomb has gone off (its count went down as it landed); nothing is left to do here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBombDeath() { }

        // Bombs still to land: until they all have, the next shot waits.
        public bool BombsBusy => _bombsToThrowRegular + _bombsToThrowRigged > 0;

        public void EnemyDied()
        {
            foreach (var e in FindObjectsOfType<Enemy>())
                if (e.Alive && !(e is BarricadeEnemy)) return;
            EndBattle(true);
        }

        public void PlayerDied() => EndBattle(false);

        private void EndBattle(bool won)
        {
            if (!BattleActive) return;
            BattleActive = false;
            _attackAt = -1f;
            _bombsToThrowRegular = _bombsToThrowRigged = _flyingRegular = _flyingRigged = 0;
            CurrentBattleState = won ? BattleState.Won : BattleState.GameOver;
            OnBattleEnded?.Invoke();
            IsBossBattle = false;
            BattleScene.Unload();
        }
    }
}
