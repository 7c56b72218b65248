using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using HarmonyLib;
using PeglinBalatroScore.Core;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinBalatroScore
{
    // The bomb chest. A wooden box sits over Peglin holding his bombs, and when he throws them they
    // tumble into it. When the throw is over the lid drops on the box, the box bursts open, and the
    // damage climbs out of the number on the chest and shatters.
    //
    // The physics, the event list and the debris are all in PeglinBalatroScore.Core. This file is
    // the UnityEngine shell: it finds the bombs, builds the visuals, ticks the core and draws what
    // it comes back with.
    internal class BombChestHud : MonoBehaviour
    {

        /// <summary>
        /// Seconds for a full fade in, as a MoveTowards step of delta / 0.25. At 60 fps that is
        /// about 0.067 a frame, so about 15 frames from 0 to 1.
        /// </summary>
        private const float FadeInSeconds = 0.25f;

        /// <summary>
        /// Seconds for a full fade out. At 60 fps each frame takes about 0.042 off the alpha, so a
        /// full fade out takes about 24 frames.
        /// </summary>
        private const float FadeOutSeconds = 0.4f;

        /// <summary>
        /// Set in Awake. The static entry points called from the patches reach the chest only
        /// through this. While it is null, their calls are dropped.
        /// </summary>
        private static BombChestHud _instance;

        // How tall the chest is, as a fraction of Peglin's height. Decides the chest's size at
        // placement.
        private const float HeightOfPeglin = 0.8f;

        // The chest stands behind Peglin: this much of a Peglin's width between them.
        private const float GapBehindPeglin = 0.1f;

        // Bombs fall from this far above the chest. It is only how long the bombs are out of reach
        // (see ClearDropHeight), not how long the sim runs, so it has no real cost.
        private const float DropHeight = 60f;

        // How many detonations are allowed to play their boom. Past this the lid's whole pile blows
        // at once, and playing each one's sound was most of the frame time.
        private const int MaxExplosionSounds = 4;

        // The bomb prefab's explosion state, restarted from its start when the explosion plays.
        private const string ExplosionState = "explode";

        // How many planks the box shatters into: enough to spread around it without being a crowd.
        private const int Planks = 9;

        // How many splinters the box shatters into along with the planks.
        private const int Splinters = 14;

        // How many small chips fly out with the number's digits when it shatters.
        private const int NumberChips = 10;

        // ---- tracking the throw off the battle itself ----

        // Read the battle rather than being told: there are many ways to lose a throw (cancel, time
        // out, lose, the round restarting), and reading the two counters covers all of them.
        private BombChestTimeline _timeline;

        /// <summary>
        /// Looked up with FindObjectOfType only while null, so the scene search is not repeated
        /// every frame.
        /// </summary>
        private BattleController _battle;

        /// <summary>
        /// Holds the bombs' bodies and the walls. ClearAll empties it, and the walls are rebuilt
        /// for each new chest.
        /// </summary>
        private readonly BombPhysics _physics = new BombPhysics();

        /// <summary>
        /// The i-th piece is drawn by the i-th child of _debrisLayer (see DrawDebris). Every rect
        /// added to that layer must be added in the same order as the piece it stands for.
        /// </summary>
        private readonly ChestDebris _debris = new ChestDebris();

        /// <summary>
        /// Reused every frame and cleared before each Tick, so reading the timeline allocates
        /// nothing.
        /// </summary>
        private readonly List<ChestEvent> _events = new List<ChestEvent>();

        /// <summary>
        /// Detonated bombs stay here, with Done set and their image off, until ClearAll.
        /// </summary>
        private readonly List<BombView> _bombs = new List<BombView>();

        // Bombs waiting their turn to explode, queued when the lid goes down and set off by
        // ExplodeQueued.
        private readonly Queue<BombView> _toExplode = new Queue<BombView>();

        /// <summary>
        /// Booms given a sound since the last DetonateRest. It is compared with MaxExplosionSounds.
        /// </summary>
        private int _soundsPlayed;

        /// <summary>
        /// Reused buffer that GetComponentsInChildren refills each placement.
        /// </summary>
        private readonly List<SpriteRenderer> _sprites = new List<SpriteRenderer>();

        /// <summary>
        /// Written out in full because UnityEngine also has a Random.
        /// </summary>
        private readonly System.Random _random = new System.Random();

        // Bombs already added to the chest, so one being watched from two places at once is not
        // dropped twice.
        private readonly HashSet<int> _countedBombs = new HashSet<int>();

        // ---- the chest itself ----

        private RectTransform _root;

        /// <summary>
        /// Its alpha carries the fade. It neither takes nor blocks clicks.
        /// </summary>
        private CanvasGroup _group;

        // Bombs and the shards they break into sit on their own layer, in front of the lid, so the
        // lid's rim never clips them when it drops. The lid is on both sides of this one.
        private RectTransform _bombLayer;

        private RawImage _back;

        private RawImage _front;

        private RectTransform _debrisLayer;

        private DamagePop _pop;

        private Texture2D _backTexture;

        private Texture2D _frontTexture;

        private Texture2D _plankTexture;

        private Texture2D _splinterTexture;

        /// <summary>
        /// Copied from BombChestShape once in Awake. Every bomb uses it for its body and to size
        /// its picture.
        /// </summary>
        private float _bombRadius;

        /// <summary>
        /// Goes from 0 (hidden) to 1 (shown). Update moves it, and the CanvasGroup mirrors it.
        /// </summary>
        private float _alpha;

        /// <summary>
        /// Set by a Hide event. It is cleared only once the fade has reached 0 and the chest is
        /// cleared, or when the chest is abandoned.
        /// </summary>
        private bool _hiding;

        private bool _warnedPeglin;

        private bool _loggedPlacement;

        private bool _built;

        /// <summary>
        /// Compared with the timeline's ChestId in DropBomb. A different value means a new chest,
        /// so the old one's bombs and debris are cleared first.
        /// </summary>
        private int _chestId;

        /// <summary>
        /// Unscaled time of the next canvas and font resync. This keeps them to at most one every
        /// 0.5 s.
        /// </summary>
        private float _nextCanvasSync;

        // How many regular and rigged bombs the battle had queued to the throw when last read. A
        // rise between two readings is a bomb picked up since. The two are counted apart: the throw
        // is over only when both counts are empty, and counting one alone would take its emptying
        // for the end of the throw, with part of the pile still in the battle.
        private int _seenBombs;

        private int _seenRiggedBombs;

        // The chest was unwanted during this throw, so the throw is let go rather than followed.
        // The hold lifts once both counts are back at 0 with the chest wanted, or the battle ends.
        private bool _keepDropped;

        // One bomb in the chest: its physics body, its picture, and whether it has gone off.
        private class BombView
        {
            /// <summary>
            /// Removed from the physics when the bomb detonates. The reference is kept for its last
            /// position.
            /// </summary>
            public PhysicsBall Ball;
            public Image Image;
            public bool Rigged;
            public bool Done;              // already detonated
        }

        // BattleController's private fields: Peglin, the bomb prefabs and the queued bombs.
        private static readonly AccessTools.FieldRef<BattleController, Transform> PlayerRef =
            AccessTools.FieldRefAccess<BattleController, Transform>("_playerTransform");

        private static readonly AccessTools.FieldRef<BattleController, GameObject> BombPrefabRef =
            AccessTools.FieldRefAccess<BattleController, GameObject>("_tossableBombPrefab");

        private static readonly AccessTools.FieldRef<BattleController, GameObject> RiggedBombPrefabRef =
            AccessTools.FieldRefAccess<BattleController, GameObject>("_tossableRiggedBombPrefab");

        // How many of the throw's bombs have not yet landed in the chest. Added to when one is
        // picked up and taken away when it lands, and a throw is over when both reach nought.
        private static readonly AccessTools.FieldRef<BattleController, int> BombsToThrowRef =
            AccessTools.FieldRefAccess<BattleController, int>("_bombsToThrowRegular");

        private static readonly AccessTools.FieldRef<BattleController, int> RiggedBombsToThrowRef =
            AccessTools.FieldRefAccess<BattleController, int>("_bombsToThrowRigged");

        // Called from BombDamagePatch. Starting the throw is what shows the chest, so this does not
        // also watch for bomb pickups: the counters are the real signal and catch every way a throw
        // can start, including a second throw mid-way through the first.
        internal static void BombDamage(BombLob bomb, long amount)
        {
            // The score's bomb tally takes the hit whatever the chest is doing.
            if (bomb != null)
            {
                // Recorded before the instance check, so the score counts bomb hits even with no
                // chest built.
                ScoreHud.Bombs.Add(bomb.GetInstanceID(), amount);
            }

            // No chest, or a null bomb: there is nothing to add the damage to.
            if (_instance == null || _instance._timeline == null || bomb == null)
            {
                return;
            }

            // Once per bomb: the chest takes a bomb's damage from its first hit only.
            if (_instance._countedBombs.Add(bomb.GetInstanceID()))
            {
                // HashSet.Add is false for an instance id already seen, so a second hit from the
                // same bomb never adds to the chest again. ClearAll empties the set for the next
                // chest.
                _instance._timeline.AddDamage(amount);
            }
        }

        // Called when a bomb goes off, the point where Balatro plays one hand. The throw is read
        // off the battle's counts elsewhere, which a detonation never changes: the counts drop when
        // a bomb lands in the chest, while the explosion is what fires later or can stop the turn
        // early and empty the chest by another path.
        internal static void BombDetonated(BattleController battle)
        {
            // Null-safe, because it runs inside the game's own OnBombDeath.
            if (_instance == null || _instance._timeline == null || battle == null)
            {
                return;
            }

            // The throw is still going while a bomb remains to land. It is over only once BOTH
            // counts are nought, and a detonation does not change them, so checking ThrowFinished
            // at each one ended the chest mid-throw, with the lid shut and the rest of the pile
            // still falling in.
            if (BombsToThrowRef(battle) > 0 || RiggedBombsToThrowRef(battle) > 0)
            {
                return;
            }

            // Reached only when both counts are 0 at the moment a bomb goes off.
            _instance._timeline.ThrowFinished();
        }

        private void Awake()
        {
            // The last one created wins. The static calls always go to it.
            _instance = this;
            _timeline = new BombChestTimeline();
            _bombRadius = BombChestShape.BombRadius;

            // How far the pile may rise, passed on to the physics as it stands.
            _physics.SpillHeight = BombChestShape.SpillHeight;

            // A bomb can land close enough to the middle that the walls still hold back both corners
            // under gravity, and then it sits on nothing at all and covers the number. A push that
            // fades with how much there is to spill is what gives way first.
            _physics.SpillPush = BombChestShape.SpillPush;

            // Built once here so there are walls before the first bomb. DropBomb rebuilds them
            // when a new chest starts.
            BombChestShape.BuildWalls(_physics.Segments);
        }

        /// <summary>
        /// The textures come from ChestArt in Build and are destroyed with this component.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(_backTexture);
            Destroy(_frontTexture);
            Destroy(_plankTexture);
            Destroy(_splinterTexture);
        }

        // The chest is built the first time there is something to show it on.
        private bool Build()
        {
            // Build runs every Update until it succeeds, so a missing HUD only delays the chest.
            if (_built)
            {
                return true;
            }

            ScoreHud hud = ScoreHud.Instance;
            // Fails until the Score HUD and its canvas exist. Nothing is created on a failed try.
            if (hud == null || hud.CanvasRect == null)
            {
                return false;
            }

            _root = ScoreBox.NewRect("BombChest", hud.CanvasRect);
            // Centre-anchored, so anchoredPosition takes the canvas-local points that ToCanvas
            // returns.
            _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);

            // Pivoted on the bottom edge at its centre, so it is standing on Peglin's feet as soon as
            // it is placed there.
            _root.pivot = new Vector2(0.5f, 0f);
            // Sized in the shape's own units. Placement applies the on-screen size through
            // localScale.
            _root.sizeDelta = new Vector2(BombChestShape.OuterWidth, BombChestShape.OuterHeight);

            // Under the HUD itself, so the number on it is read over the wooden fronts, which overlap
            // it around the foot.
            _root.SetAsFirstSibling();

            _group = _root.gameObject.AddComponent<CanvasGroup>();
            _group.blocksRaycasts = false;
            _group.interactable = false;

            _backTexture = ChestArt.Back();
            _frontTexture = ChestArt.Front();
            _plankTexture = ChestArt.Plank();
            _splinterTexture = ChestArt.Splinter();

            // The lid's front fascia is in front of the bombs (they fall inside), and the underside
            // and back are behind them, so a bomb meets the lid's rim as it closes.
            _back = ChestImage("Back", _backTexture);

            _bombLayer = ScoreBox.NewRect("Bombs", _root);
            Anchor(_bombLayer);

            _front = ChestImage("Front", _frontTexture);

            // Created after the front, so planks, shards and digits draw over the box.
            _debrisLayer = ScoreBox.NewRect("Debris", _root);
            Anchor(_debrisLayer);

            _pop = new DamagePop(_root);

            // Stays inactive until TryPlace has somewhere to put it.
            _root.gameObject.SetActive(false);
            _built = true;
            return true;
        }

        private RawImage ChestImage(string name, Texture texture)
        {
            RectTransform rect = ScoreBox.NewRect(name, _root);
            ScoreBox.Stretch(rect);
            RawImage image = rect.gameObject.AddComponent<RawImage>();
            image.texture = texture;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// A zero-size rect pinned at the chest's bottom middle. A child anchored at (0.5, 0.5)
        /// sits on that point, so physics X and Y go straight into anchoredPosition.
        /// </summary>
        private static void Anchor(RectTransform rect)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = Vector2.zero;
        }

        // ---- reading Peglin's bombs off the battle ----

        // Follows the throw off the battle's two bomb counts. A chest that is unwanted part-way
        // through a throw (turned off, or hidden by another mod) lets that throw go, so the next
        // throw never starts on top of a part-way pile. The next throw once it is wanted again
        // brings the chest back.
        private void WatchBombs()
        {
            // Turned off in the settings, or held back by another mod through the API.
            bool wanted = Plugin.ShowBombChest.Value && !BalatroScoreApi.IsSuppressed(BalatroScoreApi.PartBombChest);
            if (!wanted)
            {
                // While unwanted, the current throw is let go rather than followed.
                _keepDropped = true;
            }

            // A fresh battle starts both counts from 0, so bombs already queued in it read as new
            // ones.
            if (_battle == null && BattleController.BattleActive)
            {
                _battle = UnityEngine.Object.FindObjectOfType<BattleController>();
                _seenBombs = 0;
                _seenRiggedBombs = 0;
            }

            // The battle has ended, or there never was one. The next battle's counts start from 0
            // again.
            if (_battle == null || !BattleController.BattleActive)
            {
                _seenBombs = 0;
                _seenRiggedBombs = 0;

                // Counting up and fading is only for a chest that is shown and still following its
                // throw. Otherwise it is reset at once.
                if (wanted && !_keepDropped)
                {
                    // The battle is gone, so the throw is over: the chest is let finish its count
                    // and fade out.
                    _timeline.ThrowFinished();
                }
                else
                {
                    _timeline.Reset();
                }
                _keepDropped = false;
                return;
            }

            int regulars = BombsToThrowRef(_battle);
            int rigged = RiggedBombsToThrowRef(_battle);

            // Once both counts are 0 while the chest is wanted, the hold lifts, and the next rise
            // is a new throw.
            if (wanted && regulars == 0 && rigged == 0)
            {
                _keepDropped = false;
            }

            if (_keepDropped)
            {
                // Nothing to follow while the chest is hidden, and the next count that rises is a
                // new throw, not bombs left over from this one.
                _seenBombs = 0;
                _seenRiggedBombs = 0;
                _timeline.Reset();
                return;
            }

            // Counts what was ADDED since the last reading, not what happened last, so a count that
            // is bumped again mid-throw is not counted twice.
            for (int i = _seenRiggedBombs; i < rigged; i++)
            {
                _timeline.BombAdded(true);
            }

            for (int i = _seenBombs; i < regulars; i++)
            {
                _timeline.BombAdded(false);
            }

            // Ends the throw only on the frame the counts fall to 0. With both seen counts at 0,
            // an idle battle never ends a throw that did not start.
            if (regulars == 0 && rigged == 0)
            {
                if (_seenBombs > 0 || _seenRiggedBombs > 0)
                {
                    _timeline.ThrowFinished();
                }
            }

            // Stored after the loops, so the next frame measures its rise from here.
            _seenBombs = regulars;
            _seenRiggedBombs = rigged;
        }

        private void Update()
        {
            // Runs before the pause check, so the counts are still read while the game is paused.
            WatchBombs();

            // The pause screen only freezes the game's time. The chest runs on unscaled time, so
            // without this its bombs would keep falling and its lid keep dropping behind the pause
            // screen. Paused means a time scale of 0.
            if (Time.timeScale <= 0f)
            {
                return;
            }

            // Idle, not fading and fully faded out: there is nothing to tick. This also puts off
            // Build until the first throw.
            if (_timeline == null
                || (_timeline.Phase == ChestPhase.Hidden && !_hiding && _alpha <= 0f))
            {
                return;
            }

            if (!Build())
            {
                return;
            }

            // Unscaled, so the chest keeps real-time speed under any time scale above 0.
            float delta = Time.unscaledDeltaTime;

            if (!TryPlace())
            {
                // Peglin is not on screen to stand the chest on (map, scene change, a menu), so
                // whatever was happening is abandoned rather than left falling in mid air. ThrowFinished
                // cannot be used for this: it lets the chest finish the damage count up.
                _timeline.Reset();
                // Also empties the counted bomb ids, so a later hit from the same bombs can count
                // toward a new chest.
                ClearAll();
                _alpha = 0f;
                _hiding = false;
                _root.gameObject.SetActive(false);
                return;
            }

            // Events from the previous frame were already acted on. Keeping them would replay
            // drops and bursts.
            _events.Clear();
            _timeline.Tick(delta, _events);

            foreach (ChestEvent ev in _events)
            {
                switch (ev.Kind)
                {
                    case ChestEventKind.Drop:
                        DropBomb(ev.Rigged, ev.Instant);
                        break;
                    case ChestEventKind.Burst:
                        Burst();
                        break;
                    case ChestEventKind.DetonateAll:
                        DetonateRest();
                        break;
                    case ChestEventKind.ShowTotal:
                        _pop.Show(TotalText(), new Vector2(0f, BombChestShape.OuterHeight / 2f));
                        break;
                    case ChestEventKind.Hide:
                        _hiding = true;
                        break;
                }
            }

            // Debris is capped at 0.05 s a step. A 0.2 s hitch moves the shards only 0.05 s, so
            // they do not jump through the ground.
            _physics.Advance(delta);
            _debris.Step(Mathf.Min(delta, 0.05f));

            // Detonations queued by the lid going down are set off here.
            ExplodeQueued();

            DrawBombs();
            DrawDebris();

            if (_pop.Showing)
            {
                // Re-read every frame, because the number is still rising while it is on screen.
                _pop.SetText(TotalText());
                _pop.Tick(delta);

                // Once the number has been shown long enough it shatters.
                if (_pop.Age >= BombChestTimeline.NumberShatterSeconds)
                {
                    // Once the pop is hidden, Showing is false and later frames skip this block.
                    ShatterNumber();
                }
            }

            bool wantVisible = !_hiding && _timeline.Phase != ChestPhase.Hidden;
            _alpha = Mathf.MoveTowards(_alpha, wantVisible ? 1f : 0f, delta / (wantVisible ? FadeInSeconds : FadeOutSeconds));
            _group.alpha = _alpha;

            // Only once fully faded is everything torn down. Tearing down earlier would cut the
            // fade short.
            if (!wantVisible && _alpha <= 0f)
            {
                _hiding = false;
                ClearAll();
                _root.gameObject.SetActive(false);
            }
        }

        // ---- placement behind Peglin ----

        private bool TryPlace()
        {
            // Looked up here as well, since WatchBombs only searches while BattleActive is true.
            if (_battle == null)
            {
                _battle = UnityEngine.Object.FindObjectOfType<BattleController>();
            }

            Transform player = _battle != null ? PlayerRef(_battle) : null;
            Camera worldCamera = Camera.main;

            // No Peglin or no main camera gives nothing to stand the chest on, and Update abandons
            // the chest.
            if (player == null || worldCamera == null)
            {
                return false;
            }

            // Peglin's own sprites, not his transform: the transform alone says nothing about how
            // big he is on screen, so the real sprites are measured.
            //
            // Bounds.Encapsulate leaves the bounds degenerate when the first is empty, so the first
            // sprite's bounds are taken as they are.
            Bounds peglin = default;
            bool haveBounds = false;

            player.GetComponentsInChildren(_sprites);
            foreach (SpriteRenderer sprite in _sprites)
            {
                // Disabled renderers and empty ones would add size that is not seen.
                if (!sprite.enabled || sprite.sprite == null)
                {
                    continue;
                }

                if (haveBounds)
                {
                    peglin.Encapsulate(sprite.bounds);
                }
                else
                {
                    peglin = sprite.bounds;
                    haveBounds = true;
                }
            }

            if (!haveBounds)
            {
                if (!_warnedPeglin)
                {
                    _warnedPeglin = true;
                    Plugin.Log.LogWarning("Couldn't find Peglin's sprite, so the bomb chest is placed " +
                                          "from his position instead.");
                }
                // A one-unit box around his position, so the sizing below still has a height and
                // width.
                peglin = new Bounds(player.position, Vector3.one);
            }

            ScoreHud hud = ScoreHud.Instance;

            // The Score HUD can swap its canvases while the game runs, so it is asked for them again.
            if (Time.unscaledTime >= _nextCanvasSync)
            {
                // Throttled because a resync redoes the canvas, the font and the pop's sorting.
                _nextCanvasSync = Time.unscaledTime + 0.5f;
                hud.SyncCanvasNow();
                ScoreHud.ApplyFontNow();
                _pop?.SetSorting(hud.HudCanvas);
            }

            // Activated before being moved, every frame placement succeeds.
            _root.gameObject.SetActive(true);

            // Peglin in the chest canvas's own units.
            Vector2 bottomLeft = ToCanvas(hud, worldCamera, new Vector3(peglin.min.x, peglin.min.y, peglin.center.z));
            Vector2 topRight = ToCanvas(hud, worldCamera, new Vector3(peglin.max.x, peglin.max.y, peglin.center.z));

            // Floored at 10 canvas units, so a Peglin squashed to a line still gives a chest that
            // can be seen.
            float peglinHeight = Mathf.Max(10f, topRight.y - bottomLeft.y);
            float peglinWidth = Mathf.Max(10f, topRight.x - bottomLeft.x);

            // With Peglin 200 units tall, an OuterHeight of 100 and ChestScale 1, scale = 200 ×
            // 0.8 / 100 = 1.6. The chest is then 160 units tall, 0.8 of Peglin.
            float scale = peglinHeight * HeightOfPeglin / BombChestShape.OuterHeight * Plugin.ChestScale.Value;

            // Behind the back edge, so seen from the camera it reads as being behind Peglin. The
            // width comes from the height (the art's ratio).
            float backX = bottomLeft.x - peglinWidth * GapBehindPeglin;
            _root.localScale = Vector3.one * scale;

            // The pivot is the bottom edge's middle, scaled with the chest, so the offset inward is
            // half of the scaled width.
            _root.anchoredPosition = new Vector2(
                backX - BombChestShape.OuterWidth * scale / 2f,
                bottomLeft.y);

            if (!_loggedPlacement)
            {
                // Logged once, for the first placement only.
                _loggedPlacement = true;
                ModLog.Info($"Bomb chest placed behind Peglin at {_root.anchoredPosition} " +
                            $"(Peglin {peglinWidth:0}x{peglinHeight:0} canvas units, chest scale {scale:0.00}).");
            }
            return true;
        }

        private static Vector2 ToCanvas(ScoreHud hud, Camera worldCamera, Vector3 world)
        {
            Vector2 screen = worldCamera.WorldToScreenPoint(world);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(hud.CanvasRect, screen, hud.HudCamera, out Vector2 local);
            return local;
        }

        // ---- bombs ----

        // A bomb lands in the chest. They are drawn as the game's own bombs: the battle's normal
        // bomb sprite for a regular, and its rigged bomb for a rigged one.
        private void DropBomb(bool rigged, bool instant)
        {
            if (_timeline.ChestId != _chestId)
            {
                _chestId = _timeline.ChestId;
                ClearAll();

                // A new chest: its walls go back up after the last one burst.
                BombChestShape.BuildWalls(_physics.Segments);
                _hiding = false;
                _front.enabled = true;
                _back.enabled = true;
            }

            // DropX takes a value in [-1, 1).
            float x = BombChestShape.DropX((float)(_random.NextDouble() * 2.0 - 1.0));

            // High enough that every bomb from the throw is above the chest before the body is made,
            // unless it is to be dropped straight in.
            float dropHeight = instant ? 5f + _bombRadius : BombChestShape.OuterHeight + DropHeight;

            // Computed rather than read off the number, so the body is never over a body.
            float y = _physics.ClearDropHeight(x, _bombRadius, dropHeight);
            PhysicsBall ball = _physics.AddBall(x, y, _bombRadius);
            // A random starting turn, so the bombs do not all sit upright.
            ball.Angle = (float)(_random.NextDouble() * Math.PI * 2.0);

            RectTransform rect = ScoreBox.NewRect("Bomb", _bombLayer);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            // 2.6 times the radius, 1.3 times the body's diameter. A radius of 10 gives a 26-unit
            // square.
            rect.sizeDelta = Vector2.one * _bombRadius * 2.6f;

            Image image = rect.gameObject.AddComponent<Image>();
            image.sprite = BombSprite(rigged);
            image.preserveAspect = true;
            image.raycastTarget = false;

            if (image.sprite == null)
            {
                // No sprite to draw, so a plain colour instead.
                image.color = rigged ? ScoreColours.BombRed : new Color32(40, 40, 52, 255);
            }

            // Rigged is kept so the explosion uses the matching prefab.
            _bombs.Add(new BombView { Ball = ball, Image = image, Rigged = rigged });
        }

        private void DrawBombs()
        {
            foreach (BombView bomb in _bombs)
            {
                RectTransform rect = bomb.Image.rectTransform;
                // Same units as the physics: the bomb layer is a zero-size point on the chest's
                // floor.
                rect.anchoredPosition = new Vector2(bomb.Ball.X, bomb.Ball.Y);

                // The sprite's pivot is its middle, so it rolls around its own centre along with
                // the physics body rather than swinging about the chest origin.
                rect.localRotation = Quaternion.Euler(0f, 0f, bomb.Ball.Angle * Mathf.Rad2Deg);
            }
        }

        // Queues whatever is still in the chest when the lid goes down, once each, and starts the
        // count of booms that get a sound afresh.
        private void DetonateRest()
        {
            // Bombs already Done are skipped, so a second DetonateAll never queues a bomb twice.
            foreach (BombView bomb in _bombs)
            {
                if (!bomb.Done)
                {
                    bomb.Done = true;
                    _toExplode.Enqueue(bomb);
                }
            }

            // Each lid drop starts the sound allowance again from 0.
            _soundsPlayed = 0;
        }

        private void Detonate(BombView bomb, bool withSound)
        {
            // Also set here for a bomb that was not queued through DetonateRest.
            bomb.Done = true;

            // The boom happens at the bomb and out where Peglin stood, not inside the chest it is
            // hidden in.
            PlayExplosionAt(new Vector2(bomb.Ball.X, bomb.Ball.Y), bomb.Rigged, withSound);

            // The image is hidden, not destroyed. ClearAll destroys the objects under the layer.
            bomb.Image.enabled = false;
            _physics.Remove(bomb.Ball);
        }

        // The lid has dropped on the box: the sides fall away, and the planks and splinters burst
        // up out of it. The number is shattered later, as glyphs.
        private void Burst()
        {
            // The sides are gone, so only the ground is left for the bombs and shards to land on.
            BombChestShape.BuildGroundOnly(_physics.Segments);

            // The fascia and the underside go with the sides: the lid is shut, so there is nothing
            // left of the box to be seen through.
            _front.enabled = false;
            _back.enabled = false;
            // Seeded from this chest's Random.
            _debris.Burst(Planks, Splinters, _random.Next());

            // One rect per piece, in piece order, which is how DrawDebris pairs them.
            for (int i = 0; i < _debris.Pieces.Count; i++)
            {
                DebrisPiece piece = _debris.Pieces[i];
                RectTransform rect = ScoreBox.NewRect(piece.Splinter ? "Splinter" : "Plank", _debrisLayer);
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);

                Texture2D texture = piece.Splinter ? _splinterTexture : _plankTexture;
                // Drawn at 2.5 times the texture's pixel size.
                rect.sizeDelta = new Vector2(texture.width, texture.height) * ChestArt.PixelUnits;

                RawImage image = rect.gameObject.AddComponent<RawImage>();
                image.texture = texture;
                image.raycastTarget = false;
            }
        }

        // Timed against the pop itself rather than counted off how many frames it plays, so it
        // fragments where it stands rather than a second too late.
        private void ShatterNumber()
        {
            // Read before Hide, while the glyphs still have their places.
            List<KeyValuePair<string, Vector2>> glyphs = _pop.Characters(_debrisLayer);
            _pop.Hide();

            if (glyphs.Count == 0)
            {
                return;
            }

            // Flung out from the middle of the number as a whole, so the digits punch out apart.
            Vector2 centre = Vector2.zero;
            foreach (KeyValuePair<string, Vector2> glyph in glyphs)
            {
                centre += glyph.Value;
            }
            // The mean of the glyph positions. Glyphs at x = 0, 20, 40 give a centre at x = 20.
            centre /= glyphs.Count;

            foreach (KeyValuePair<string, Vector2> glyph in glyphs)
            {
                // The rect and its piece are added one after the other, which keeps the rects
                // lined up with the pieces.
                DamagePop.Outlined(_debrisLayer, "Digit", glyph.Key, ScoreHud.GameFont);
                _debris.Shatter(glyph.Value.x, glyph.Value.y, centre.x, centre.y, _random);
            }

            // 18 units a glyph, at least 20. Four glyphs spread over 72, one over 20.
            float spread = Mathf.Max(20f, 18f * glyphs.Count);

            for (int i = 0; i < NumberChips; i++)
            {
                RectTransform rect = ScoreBox.NewRect("Chip", _debrisLayer);
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);

                // Squares of 3.75 units.
                rect.sizeDelta = Vector2.one * ChestArt.PixelUnits * 1.5f;

                Image image = rect.gameObject.AddComponent<Image>();
                // Every third chip takes the digits' dark outline: i = 0, 3, 6 and 9, so four of the ten.
                image.color = i % 3 == 0 ? ScoreColours.Outline : new Color32(255, 255, 255, 255);
                image.raycastTarget = false;

                float x = centre.x + ((float)_random.NextDouble() - 0.5f) * spread;
                float y = centre.y + ((float)_random.NextDouble() - 0.5f) * 30f;
                _debris.Shatter(x, y, centre.x, centre.y, _random);
            }
        }

        // The chest's job is to make the damage legible in chunks, which a raw 1,234,567 does not,
        // so it reads in the same form as the rest of the score (ScoreFormat.Format).
        private string TotalText()
        {
            return ScoreFormat.Format(_timeline.Damage);
        }

        private void ExplodeQueued()
        {
            // All the queued bombs go off in this one frame. PlayExplosionAt counts each one that
            // gets a sound, so with 7 queued and 4 allowed, only the first 4 are heard.
            while (_toExplode.Count > 0)
            {
                Detonate(_toExplode.Dequeue(), _soundsPlayed < MaxExplosionSounds);
            }
        }

        private void PlayExplosionAt(Vector2 chestPoint, bool rigged, bool withSound)
        {
            GameObject prefab = BombPrefab(rigged);
            Camera worldCamera = Camera.main;
            ScoreHud hud = ScoreHud.Instance;
            if (prefab == null || worldCamera == null || hud == null)
            {
                return;
            }

            // From the bomb's place *inside* the Peglin-sized chest, up to where Peglin's own throw
            // detonates it: the HUD camera's line through that chest point is out where Peglin is,
            // and where that line crosses the depth Peglin is at is the world spot.
            Vector3 chestWorld = _bombLayer.TransformPoint(chestPoint);
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(hud.HudCamera, chestWorld);

            Transform player = _battle != null ? PlayerRef(_battle) : null;
            // The z of WorldToScreenPoint is the distance from the camera. Using Peglin's puts the
            // boom on his depth, and 10 units stands in when he is missing.
            float depth = player != null ? worldCamera.WorldToScreenPoint(player.position).z : 10f;
            Vector3 world = worldCamera.ScreenToWorldPoint(new Vector3(screen.x, screen.y, depth));

            GameObject boom = UnityEngine.Object.Instantiate(prefab, world, Quaternion.identity);

            BombLob lob = boom.GetComponent<BombLob>();
            if (lob != null)
            {
                // Switched off so the bomb's own script does not run its throw.
                lob.enabled = false;
            }

            // Held still where it appears: the bomb has not been thrown, it explodes where it is.
            Rigidbody2D body = boom.GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.velocity = Vector2.zero;

                // Kinematic, not just not simulated, so it stays put: the colliders are switched
                // off below regardless.
                body.isKinematic = true;
                body.simulated = false;
            }

            // No collider of the copy can touch the board or the enemies.
            foreach (Collider2D collider in boom.GetComponentsInChildren<Collider2D>())
            {
                collider.enabled = false;
            }

            // Sorted just above the HUD canvas so the boom shows over it.
            Canvas canvas = hud.HudCanvas;
            foreach (SpriteRenderer sr in boom.GetComponentsInChildren<SpriteRenderer>())
            {
                // Takes the HUD canvas's sorting layer, five orders above it.
                sr.sortingLayerID = canvas.sortingLayerID;
                sr.sortingOrder = canvas.sortingOrder + 5;
            }

            AudioSource boomAudio = boom.GetComponent<AudioSource>();
            // A prefab with no AudioSource never uses up one of the allowed sounds.
            withSound = withSound && boomAudio != null;

            // Silenced unless it is one of the booms allowed a sound; the sound itself is started a
            // moment later in FinishExplosion.
            if (boomAudio != null)
            {
                boomAudio.volume = withSound ? 1f : 0f;
            }

            if (withSound)
            {
                _soundsPlayed++;
            }

            // The bomb's scripts are disabled, so its explosion is started by hand. A bomb whose
            // animator has no such state falls back to a trigger of the same name.
            Animator animator = boom.GetComponent<Animator>();
            if (animator != null)
            {
                // A hash of the state's name.
                int exploding = Animator.StringToHash(ExplosionState);
                if (animator.HasState(0, exploding))
                {
                    animator.Play(exploding, 0, 0f);
                }
                else
                {
                    animator.SetTrigger(ExplosionState);
                }
            }

            // Runs on this component, so the wait lasts only while it exists.
            StartCoroutine(FinishExplosion(boom, boomAudio, withSound));
        }

        // Started off a frame, so the prefab has begun playing before the sound is cued, and
        // destroyed after the burn has had time to finish rather than left for the chest's own
        // destroy to cut short.
        private static IEnumerator FinishExplosion(GameObject boom, AudioSource audio, bool withSound)
        {
            // 0.05 s of real time, which pausing does not stretch.
            yield return new WaitForSecondsRealtime(0.05f);

            if (withSound && audio != null && audio.clip != null && !audio.isPlaying)
            {
                audio.Play();
            }

            // Another 1.2 s, in real time, before the copy is removed.
            yield return new WaitForSecondsRealtime(1.2f);

            // Skips a copy that has already been destroyed elsewhere.
            if (boom != null)
            {
                Destroy(boom);
            }
        }

        // ---- debris ----

        private void DrawDebris()
        {
            // Capped at the smaller count, so a mismatch never indexes past either list.
            int drawn = Mathf.Min(_debris.Pieces.Count, _debrisLayer.childCount);
            for (int i = 0; i < drawn; i++)
            {
                DebrisPiece piece = _debris.Pieces[i];
                RectTransform rect = (RectTransform)_debrisLayer.GetChild(i);
                rect.anchoredPosition = new Vector2(piece.X, piece.Y);
                rect.localRotation = Quaternion.Euler(0f, 0f, piece.Angle * Mathf.Rad2Deg);
            }
        }

        // ---- lifecycle ----

        private void ClearAll()
        {
            // Emptied in full: the bodies, the debris, the queue, the views and the counted ids.
            _physics.Clear();
            _debris.Clear();
            _toExplode.Clear();
            _bombs.Clear();
            _countedBombs.Clear();

            if (_bombLayer != null)
            {
                DestroyChildren(_bombLayer);
                DestroyChildren(_debrisLayer);
            }

            // Null-conditional because ClearAll can run before Build has made the pop.
            _pop?.Hide();

            if (_front != null)
            {
                // Put back on because Burst turns them off. The next chest must show its box.
                _front.enabled = true;
                _back.enabled = true;
            }
        }

        private static void DestroyChildren(Transform parent)
        {
            // Destroy only happens at the end of the frame. Setting inactive hides each child at
            // once, and DetachChildren drops childCount to 0 straight away, so new debris added
            // this frame is indexed from 0.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                child.SetActive(false);
                Destroy(child);
            }

            parent.DetachChildren();
        }

        // BattleController's own bomb prefabs, falling back to the regular one when there is no
        // rigged one.
        private GameObject BombPrefab(bool rigged)
        {
            if (_battle == null)
            {
                return null;
            }

            // A missing rigged prefab falls back to the regular one. A missing regular one gives
            // null.
            GameObject prefab = rigged ? RiggedBombPrefabRef(_battle) : BombPrefabRef(_battle);
            return prefab != null ? prefab : BombPrefabRef(_battle);
        }

        // The prefab's own sprite, off the first of its sprite renderers.
        private Sprite BombSprite(bool rigged)
        {
            GameObject prefab = BombPrefab(rigged);
            // Inactive children are searched too.
            SpriteRenderer renderer = prefab != null ? prefab.GetComponentInChildren<SpriteRenderer>(true) : null;
            return renderer != null ? renderer.sprite : null;
        }
    }
}
