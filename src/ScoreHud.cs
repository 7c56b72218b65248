using System;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using PeglinBalatroScore.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace PeglinBalatroScore {

    /// <summary>
    /// The running score as three boxes under the enemy scroll - pegs, times, damage -
    /// with the landed result taking their place once the shot is done; the boxes flame
    /// up as the shot nears its target, and an overkill stamp shows when it gets there.
    /// </summary>
    internal class ScoreHud : MonoBehaviour {

        const float BoxHeight = 58f;
        const float TimesGap = 48f;
        const float TimesDrop = -6f;
        const float BossBarGap = 0.012f;
        const float ShiftSpeed = 10f;
        const float BandFill = 0.56f;
        const float BurstSeconds = 0.8f;
        const float FadeSpeed = 6f;
        const float ResultFadeSeconds = 0.3f;
        const float MaxShake = 1.6f;

        static ScoreHud _instance;

        /// <summary>
        /// Put the score up when the game does. It lives on its own object that isn't a
        /// child of the game's, so destroying the game's objects along with their scene
        /// won't take it away, and it switches itself on and off with the battle.
        /// </summary>
        public static void Ensure() {
            // Calling this again does nothing once the widget exists.
            if (_instance != null) return;
            var go = new GameObject("PeglinBalatroScore");
            // Hidden from the hierarchy and never saved with a scene.
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            _instance = go.AddComponent<ScoreHud>();
            go.AddComponent<BombChestHud>();
        }

        /// <summary>The running widget, or null before <see cref="Ensure"/>.</summary>
        internal static ScoreHud Instance => _instance;

        /// <summary>The target the current shot is measured against.</summary>
        internal long CurrentTarget => _target;

        /// <summary>The score widget's canvas, for anything that draws beside it at the
        /// same size and in the same screen space.</summary>
        internal RectTransform CanvasRect => _canvasRect;

        /// <summary>The score's canvas itself, so beside it means the same renderer and scaling.</summary>
        internal Canvas HudCanvas => _canvas;

        /// <summary>The camera the canvas is drawn from, resolved exactly as
        /// <see cref="SyncCanvas"/> resolves it.</summary>
        internal Camera HudCamera => CanvasCamera;

        /// <summary>Bring the canvas to its screen-space camera now, before the per-frame sync has run.</summary>
        internal void SyncCanvasNow() => SyncCanvas();

        readonly ScoreTracker _tracker = new ScoreTracker();

        /// <summary>Bomb damage gathered over a battle, reported on the next shot or at the battle's end.</summary>
        internal static readonly BombTally Bombs = new BombTally();

        /// <summary>The game's own attack step - whatever number comes out here is what the
        /// shot will really do, and the tracker can swap the estimated result for it.</summary>
        internal static void AttackFired(
            AttackManager attackManager, int pegTally, float damageMultiplier,
            long damageBonus, int critCount) {
            // The game's number is only taken while a result is showing or a report is still
            // waiting; at other times there is no shot for it to belong to.
            if (_instance == null
                || (_instance._tracker.Phase != ScorePhase.Result
                    && !_instance._tracker.ReportPending)) return;
            long damage = attackManager.GetCurrentDamage(
                pegTally, damageMultiplier, damageBonus, critCount, false);
            // Refine before reporting, so the total passed on is the game's own number rather than
            // the estimate.
            _instance._tracker.RefineResult(damage);
            _instance.Report();
        }

        Canvas _canvas;
        RectTransform _canvasRect;

        // Three boxes on one line under the scroll: pegs on the left, the times in the
        // middle, damage on the right. When the shot lands the result box takes their place.
        RectTransform _root;
        ScoreBox _pegs;
        ScoreBox _damage;
        ScoreBox _result;
        TextMeshProUGUI _times;
        RectTransform _timesRect;
        OverkillStamp _overkill;
        ScoreTooltip _tooltip;
        TooltipManager _gameTooltips;

        Battle.BattleController _battle;
        Battle.BattleController FindBattle() {
            if (_battle == null && Battle.BattleController.BattleActive) {
                // Searched only during an active battle. A destroyed controller compares equal to
                // null, so the next battle's one is found.
                _battle = UnityEngine.Object.FindObjectOfType<Battle.BattleController>();
            }
            return _battle;
        }

        Battle.EnemyInfoManager _scroll;
        float _nextScrollSearch;
        // -- font ----------------------------------------------------------------------

        bool _fontApplied;
        float _nextFontSearch;

        // Found once and followed from then on; set back to null if its object is ever
        // destroyed, so a scene change picks up the next scene's one.
        Battle.EnemyInfoManager FindScroll() {
            // While missing, the search runs at most once a second.
            if (_scroll == null && Time.unscaledTime >= _nextScrollSearch) {
                _nextScrollSearch = Time.unscaledTime + 1f;
                _scroll = UnityEngine.Object.FindObjectOfType<Battle.EnemyInfoManager>();
            }
            return _scroll;
        }

        bool _warnedRead;

        // The last read, so the sums are only redone when the shot changes.
        ShotDamage _lastRead;
        bool _hasRead;

        // -- the shot's animation --------------------------------------------------------

        long _target;
        long _previousTotal;
        /// <summary>
        /// Used until the first shot sets it from the floor.
        /// </summary>
        double _flameStart = FlameCurve.StartRatio;

        // How far the game's own canvases are moved down to keep clear of the boss bar.
        float _shift;
        float _nextShiftSearch;
        GameObject _bossBars;
        readonly List<ScreenShift> _shifts = new List<ScreenShift>();
        bool _loggedShift;
        string _loggedFlameNote;
        float _resultFade;

        void Awake() {
            // Its own canvas; it starts as an overlay and SyncCanvas puts it on the main
            // camera beside the game's own UI.
            var canvasGo = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvasGo.transform.SetParent(transform, false);
            _canvas = canvasGo.GetComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Only matters while the canvas is an overlay.
            _canvas.sortingOrder = 10;
            var scaler = canvasGo.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // 0.5 weighs width and height equally when scaling from 1920×1080.
            scaler.matchWidthOrHeight = 0.5f;
            _canvasRect = (RectTransform)canvasGo.transform;

            _root = ScoreBox.NewRect("Score", canvasGo.transform);
            // Just the middle of the canvas, so the shake keeps the numbers where they belong.
            _root.pivot = _root.anchorMin = _root.anchorMax = new Vector2(0.5f, 0.5f);

            // The boxes share one layer for their flames.
            var cell = ScoreBox.NewRect("Flames", _root);
            _pegs = new ScoreBox(_root, cell, "Pegs",
                TextAlignmentOptions.Right, 11, ScoreColours.PegsFlame);
            _damage = new ScoreBox(_root, cell, "Damage",
                TextAlignmentOptions.Left, 23, ScoreColours.DamageFlame);
            _pegs.SetColours(ScoreColours.PegsFace, ScoreColours.PegsShade);
            _damage.SetColours(ScoreColours.DamageFace, ScoreColours.DamageShade);

            _timesRect = ScoreBox.NewRect("Times", _root);
            _times = _timesRect.gameObject.AddComponent<TextMeshProUGUI>();
            _times.text = "x";
            _times.fontSize = 40;
            _times.alignment = TextAlignmentOptions.CenterGeoAligned;
            _times.color = ScoreColours.Times;
            _times.raycastTarget = false;

            _result = new ScoreBox(_root, cell, "Result", TextAlignmentOptions.Center, 37);
            _result.SetColours(ScoreColours.ResultFace, ScoreColours.ResultShade);
            _result.AddBorder(ScoreColours.ResultBorder);

            _overkill = new OverkillStamp(_root);
            _tooltip = new ScoreTooltip(canvasGo.transform);

            // 312 is only a starting width; Place refits it to the band.
            LayoutWidget(312);
            ShowValues(0, 0);
            ApplyPhaseLayout();
            _root.gameObject.SetActive(false);
        }

        void OnEnable() {
            // The events are subscribed while enabled and removed on disable, so a disabled or
            // destroyed widget stops receiving them.
            PachinkoBall.OnShotFired += OnShotFired;
            BattleController.OnShotComplete += OnShotComplete;
            BattleController.OnBattleEnded += OnBattleEnded;
            BattleController.OnBattleStarted += OnBattleStarted;
        }

        void OnDisable() {
            PachinkoBall.OnShotFired -= OnShotFired;
            BattleController.OnShotComplete -= OnShotComplete;
            BattleController.OnBattleEnded -= OnBattleEnded;
            BattleController.OnBattleStarted -= OnBattleStarted;
        }

        void OnBattleStarted() {
            Bombs.Clear();
            BossTarget.Get();
        }

        void OnDestroy() {
            ModLog.Info("Score widget destroyed; it will be rebuilt when the next battle starts.");
            _pegs?.Destroy();
            _damage?.Destroy();
            _result?.Destroy();
            _overkill?.Destroy();
        }

        // A shot went off: report what's waiting, then pick the target for the new shot.
        void OnShotFired(Vector2 aimVector) {
            // A total still waiting from the previous shot goes out with the previous target,
            // before _target is replaced below.
            Report();
            ReportBombs();
            var battle = FindBattle();
            // A shot fired while one is still counting doesn't restart the count.
            if (battle == null || !BattleController.BattleActive
                || _tracker.Phase == ScorePhase.Counting
                || BattleController.CurrentBattleState == BattleController.BattleState.GameOver) return;
            bool healing = battle.attackManager != null && battle.attackManager.isHeal;
            // A heal is measured against the player's max health; a hit against a provided
            // target, the boss, or the toughest enemy on screen.
            _tracker.ResultHoldSeconds = Plugin.ResultSeconds.Value;
            _tracker.BeginShot(healing);
            // Providers and the boss are consulted only for damage, and the boss only when no
            // provider gave a target.
            long provided = healing ? 0 : BalatroScoreApi.Providers.Resolve();
            long heal = healing ? PlayerMaxHealth(battle) : 0;
            long boss = provided > 0 || healing ? 0 : BossTarget.Get();
            _target = ShotTargetRules.Choose(healing, heal, provided, boss, BattleController.IsBossBattle,
                () => ToughestEnemyOnScreen(true),
                () => ToughestEnemyOnScreen(false));
            // Only damage shots set this, so bombs are always reported against the last damage
            // target, even after a heal.
            if (!healing) _damageTarget = _target;
            int floor = BossTarget.FloorInAct();
            _flameStart = FlameCurve.StartRatioForFloor(floor);
            // With a start ratio of 0.5 and a target of 200 this reads "flames light at 50% of 200
            // = 100 damage".
            string flameNote = $"floor {floor}: flames light at {_flameStart:P0} of {_target} = "
                + $"{System.Math.Ceiling(_flameStart * _target)} "
                + (healing ? "healing" : "damage");
            // Logged only when the note changes, which in practice means once per target or floor
            // rather than once per shot.
            if (flameNote != _loggedFlameNote) {
                _loggedFlameNote = flameNote;
                ModLog.Info($"Score target for this battle, {flameNote}.");
            }
            // Resetting the previous total lets the crossing test see this shot from zero, and
            // clearing _hasRead makes the next read do the sums.
            _previousTotal = 0;
            _hasRead = false;
            _overkill.Hide();
        }

        // A shot finished: count up to what it did.
        void OnShotComplete() {
            if (_tracker.Phase != ScorePhase.Counting) return;
            ReadGame(force: true);
            // The total just read is the one completed.
            _tracker.CompleteShot(_tracker.Total);
        }

        // The battle ended: don't leave a count waiting for a shot that won't finish.
        void OnBattleEnded() {
            if (_tracker.Phase == ScorePhase.Counting) {
                ReadGame(force: true);
                _tracker.CompleteShot(_tracker.Total);
            }
            Report();
            ReportBombs();
        }

        // -- each frame ----------------------------------------------------------------

        void Update() {
            float dt = Time.unscaledDeltaTime;
            float time = Time.unscaledTime;
            var battle = FindBattle();

            // A count is dropped when the battle is gone, ends when the battle falls back
            // to its stub state, and otherwise follows the game's numbers.
            if (_tracker.Phase == ScorePhase.Counting) {
                if (battle == null) {
                    _tracker.Clear();
                } else if (Battle.BattleController.CurrentBattleState == Battle.BattleController.BattleState.StubBattle) {
                    _tracker.CompleteShot(_tracker.Total);
                } else {
                    ReadGame(force: false);
                }
            }

            _tracker.Tick(dt);

            bool inBattle = battle != null && Battle.BattleController.BattleActive
                && Battle.BattleController.CurrentBattleState != Battle.BattleController.BattleState.GameOver;
            // A count or a result stays up outside battle or with the scroll hidden; only the idle
            // Ready score needs both. A paused game hides it.
            bool wanted = Plugin.ShowScore.Value
                && Time.timeScale > 0f
                && (_tracker.Phase != ScorePhase.Ready || (inBattle && ScrollVisible()))
                && !BalatroScoreApi.IsSuppressed(BalatroScoreApi.PartScore);
            // At 6 per second a full fade in or out takes about 0.17 s.
            _alpha = Mathf.MoveTowards(_alpha, wanted ? 1f : 0f, FadeSpeed * dt);

            // Fully faded, the widget is switched off and the rest of the frame's work is skipped.
            if (_alpha <= 0f) {
                if (_root.gameObject.activeSelf) _root.gameObject.SetActive(false);
                _tooltip.Hide();
                return;
            }

            _root.gameObject.SetActive(true);
            ApplyFont();
            SyncCanvas();
            Place();
            Animate(dt, time);
            UpdateTooltip();
        }

        // Pass the shot's total on when the tracker has one waiting.
        void Report() {
            if (_tracker.TakeReport(out long points, out bool heal))
                BalatroScoreApi.ReportShot(heal, points, _target);
        }

        void ReportBombs() {
            if (Bombs.TakeTotal(out long points))
                BalatroScoreApi.ReportBombs(points, _damageTarget);
        }

        void UpdateTooltip() {
            // The whole widget is the thing to explain.
            if (!RectTransformUtility.RectangleContainsScreenPoint(_root, Input.mousePosition, CanvasCamera)) {
                _tooltip.Hide();
                return;
            }
            string text = ScoreExplanation.Build(_tracker.LastShotTotal, _tracker.LastShotWasHeal);
            // The score box's bottom-right corner in the canvas, where the tooltip hangs from.
            var corners = new Vector3[4];
            _root.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 3 is
            // the bottom-right corner.
            Vector2 rightBottom = _canvasRect.InverseTransformPoint(corners[3]);
            // The canvas's local origin is its centre, so minus half its height is its bottom
            // edge.
            _tooltip.Show(text, rightBottom, -_canvasRect.rect.height / 2f);
        }

        void ReadGame(bool force) {
            var battle = FindBattle();
            if (battle == null) return;
            try {
                var read = ShotDamage.ReadInputs(battle);
                // Skip the sums when nothing that feeds them has changed.
                if (!force && _hasRead && read.SameInputs(_lastRead)) return;
                read.Calculate(battle);
                _lastRead = read;
                _hasRead = true;
                _tracker.Update(read.PegTally, read.PerPeg, read.Total);
            } catch (Exception e) {
                if (!_warnedRead) { _warnedRead = true; Plugin.Log.LogWarning($"Couldn't read the shot's damage from the game: {e}"); }
            }
        }

        // -- drawing -------------------------------------------------------------------

        float _alpha;
        ScorePhase _shownPhase;
        bool _shownHeal;
        long _damageTarget;
        double _intensity;
        float _burst;

        const float BurstExtraIntensity = 0.9f;

        // How fast the flames follow the shot, as a fraction of the target per second.
        const float IntensityRiseSpeed = 3f;
        const float IntensityFallSpeed = 1.2f;

        void Animate(float deltaTime, float time) {
            if (_tracker.Phase != _shownPhase || _tracker.IsHeal != _shownHeal) {
                bool toResult = _tracker.Phase == ScorePhase.Result;
                // Going from a result back to ready, the result plaque fades out.
                _resultFade = _shownPhase == ScorePhase.Result && _tracker.Phase == ScorePhase.Ready
                    ? ResultFadeSeconds : 0;
                _shownPhase = _tracker.Phase;
                _shownHeal = _tracker.IsHeal;
                ApplyPhaseLayout();
                // Entering a result, the result box is blanked so the new total pops in.
                if (toResult) _result.SetValue(-1, string.Empty);
            }

            long total = _tracker.Total;
            if (_tracker.Phase == ScorePhase.Result) {
                bool resultWasBlank = _result.Value < 0;
                _result.SetValue(total, ScoreFormat.Format(total));
                if (resultWasBlank) _result.Punch(1f);
                if (!Plugin.ShowOverkill.Value || BalatroScoreApi.IsSuppressed(BalatroScoreApi.PartOverkill)) _overkill.Hide();
                else if (_target > 0 && total >= _target) _overkill.Show(_tracker.IsHeal);
                else _overkill.Hide();
            } else {
                ShowValues(_tracker.Pegs, _tracker.PerPeg);
                // In Ready the stamp is left alone until the fade ends, because FadeResult is
                // still fading it out.
                if (_tracker.Phase == ScorePhase.Ready && _resultFade <= 0) _overkill.Hide();
            }

            // Crossing the target is the moment: every plaque pops and the flames flare.
            if (_tracker.Phase != ScorePhase.Ready
                && FlameCurve.CrossedTarget(_previousTotal, total, _target)) {
                _burst = BurstSeconds;
                _pegs.Punch(1f);
                _damage.Punch(1f);
                _result.Punch(1f);
            }
            _previousTotal = total;
            _burst = Mathf.Max(0, _burst - deltaTime);

            // The plaques flame in proportion to the shot's progress toward the target;
            // a spent flame fades slower than a fresh one lights, so the tail still shows.
            double reached = _tracker.Phase == ScorePhase.Ready
                ? 0 : FlameCurve.Intensity(total, _target, _flameStart);
            // Rising at 3 per second and falling at 1.2, a full flame lights in about 0.33 s and
            // dies away in about 0.83 s.
            double rate = reached > _intensity ? IntensityRiseSpeed : IntensityFallSpeed;
            _intensity = MoveTowards(_intensity, reached, rate * deltaTime);
            // The burst adds up to 0.9 on top and falls linearly to nothing over 0.8 s. A full
            // flame at the moment of crossing therefore reads 1.9.
            double intensity = Plugin.ShowFlames.Value ? _intensity + BurstExtraIntensity * (_burst / BurstSeconds) : 0;
            // Shake uses the raw burst seconds and is capped. An intensity of 1 plus a fresh 0.8 s
            // burst gives 1.8, which is held to 1.6.
            float shake = Plugin.ShakeNumbers.Value ? Mathf.Min(MaxShake, (float)_intensity + _burst) : 0f;

            _pegs.Tick(deltaTime, time, shake, intensity);
            _damage.Tick(deltaTime, time, shake, intensity);
            // The result box shakes with the rest but never flames.
            _result.Tick(deltaTime, time, shake, 0);
            _overkill.Tick(deltaTime, time);
            FadeResult(deltaTime);
        }

        /// <summary>Show the peg count and the damage per peg.</summary>
        void ShowValues(long pegs, long perPeg) {
            _pegs.SetValue(pegs, ScoreFormat.Format(pegs));
            _damage.SetValue(perPeg, ScoreFormat.Format(perPeg));
        }

        /// <summary>The pegs, times and damage while counting, the result box once the shot
        /// has landed; a heal takes the heal colours.</summary>
        void ApplyPhaseLayout() {
            bool result = _tracker.Phase == ScorePhase.Result;
            _pegs.SetVisible(1f);
            _damage.SetVisible(1f);
            _pegs.Rect.gameObject.SetActive(!result);
            _damage.Rect.gameObject.SetActive(!result);
            _times.gameObject.SetActive(!result);
            // The result box stays shown while its fade is running.
            _result.SetVisible(result || _resultFade > 0 ? 1f : 0f);
            _result.Rect.gameObject.SetActive(result || _resultFade > 0);
            bool heal = _tracker.IsHeal;
            _damage.SetColours(heal ? ScoreColours.HealFace : ScoreColours.DamageFace,
                heal ? ScoreColours.HealShade : ScoreColours.DamageShade,
                heal ? ScoreColours.HealFlame : ScoreColours.DamageFlame);
            if (result) _result.SetTextColour(heal ? ScoreColours.HealFlame.Bright : ScoreColours.Text);
        }

        /// <summary>How the result plaque and its stamp leave, so the result isn't cut off mid-read.</summary>
        void FadeResult(float deltaTime) {
            if (_resultFade <= 0) return;
            _resultFade = Mathf.Max(0, _resultFade - deltaTime);
            // The backing and the stamp leave together.
            float fade = _resultFade / ResultFadeSeconds;
            _result.SetVisible(fade);
            _overkill.SetAlpha(fade);
            if (_resultFade <= 0) {
                _result.Rect.gameObject.SetActive(false);
                _overkill.Hide();
            }
        }

        // -- placement -----------------------------------------------------------------

        // The score's spot on screen, in canvas units: under the scroll, above the peg field.
        void Place() {
            var cam = Camera.main;
            Rect r = cam != null ? cam.pixelRect : new Rect(0, 0, Screen.width, Screen.height);
            // These are fractions of the camera's pixel rect. With y up, "top" lies below "floor",
            // so the band is 0.101 of the height, about 109 px at 1080.
            float left = r.x + r.width * 0.8175f;  // the inner edge of the game's right wall
            float right = r.xMax - r.width * 0.01f;
            float floor = r.yMax - r.height * 0.312f;  // the peg field's floor
            float top = r.yMax - r.height * 0.413f;  // the scroll's top edge
            // The fit is computed in canvas units, so the CanvasScaler's own scale doesn't
            // enter it; the widget's transform scale is the only size change.

            Vector2 leftFloor = ToCanvas(new Vector2(left, floor));
            Vector2 rightTop = ToCanvas(new Vector2(right, top));
            // The box's scale fills part of the band between the two.
            float rawHeight = leftFloor.y - rightTop.y;
            // At 109 canvas units the scale is 109 × 0.56 / 58 ≈ 1.05 with the user scale at 1.
            // The 0.1 floor keeps the scale positive, so the width below never divides by zero.
            float scale = Mathf.Max(0.1f, rawHeight
                * BandFill / BoxHeight * Plugin.Scale.Value);
            // Refit the width once the scale is known.
            float fitWidth = (rightTop.x - leftFloor.x) / scale;
            // The half-unit tolerance stops a rebuild of every box each frame over rounding noise.
            if (Mathf.Abs(fitWidth - _layoutWidth) > 0.5f) LayoutWidget(fitWidth);
            _root.anchoredPosition = (leftFloor + rightTop) / 2f
                + new Vector2(Plugin.OffsetX.Value, Plugin.OffsetY.Value);  // straight to the band's middle
            _root.localScale = Vector3.one * scale;
        }

        Vector2 ToCanvas(Vector2 screenPoint) {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _canvasRect, screenPoint, CanvasCamera, out var local);
            return local;
        }

        // -- the rest of the stack ----------------------------------------------------

        // The game's tooltip canvases, looked up every couple of seconds; the score sorts below them.
        readonly List<Canvas> _tooltipCanvases = new List<Canvas>();
        float _nextTooltipSearch;
        bool _loggedSorting;

        internal static TMP_FontAsset GameFont { get; private set; }
        /// <summary>Picks up the game's font now, rather than on the next frame.</summary>
        internal static void ApplyFontNow() { if (_instance != null) _instance.ApplyFont(); }
        float _layoutWidth = -1f;

        void FindTooltipCanvases() {
            _tooltipCanvases.Clear();
            _gameTooltips = FindObjectOfType<TooltipManager>();
            if (_gameTooltips != null && _gameTooltips.GetComponent<Canvas>() != null)
                _tooltipCanvases.Add(_gameTooltips.GetComponent<Canvas>());
            foreach (var tip in Resources.FindObjectsOfTypeAll<RelicTooltip>())
                if (tip.gameObject.scene.IsValid()) {
                    var canvas = tip.GetComponentInParent<Canvas>(includeInactive: true);
                    // Tooltips that share a root canvas add it only once.
                    if (canvas != null && !_tooltipCanvases.Contains(canvas.rootCanvas))
                        _tooltipCanvases.Add(canvas.rootCanvas);
                }
        }

        // The camera the canvas is drawn from; none while it's an overlay.
        Camera CanvasCamera => _canvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null : _canvas.worldCamera;

        void SyncCanvas() {
            var cam = Camera.main;
            // With no main camera the canvas falls back to an overlay, and CanvasCamera then
            // returns null for every screen conversion.
            if (cam == null) { _canvas.renderMode = RenderMode.ScreenSpaceOverlay; return; }

            var scroll = FindScroll();
            var scrollCanvas = scroll != null && scroll.GetComponentInParent<Canvas>() != null
                ? scroll.GetComponentInParent<Canvas>().rootCanvas : null;
            if (Time.unscaledTime >= _nextTooltipSearch) {
                _nextTooltipSearch = Time.unscaledTime + 2f;
                FindTooltipCanvases();
            }
            var tooltipCanvas = _gameTooltips != null ? _gameTooltips.GetComponent<Canvas>() : null;
            // Drawn by the main camera, sorted just above the scroll and below any tooltip
            // canvas on the same layer.
            _canvas.renderMode = RenderMode.ScreenSpaceCamera;
            _canvas.worldCamera = cam;
            int layer = scrollCanvas != null ? scrollCanvas.sortingLayerID
                : tooltipCanvas != null ? tooltipCanvas.sortingLayerID : 0;
            int order = scrollCanvas != null ? scrollCanvas.sortingOrder + 1
                : tooltipCanvas != null ? tooltipCanvas.sortingOrder - 1 : 0;
            // Overlay canvases always draw above camera-space ones, so only same-layer camera
            // canvases can push the order down below them.
            foreach (var c in _tooltipCanvases)
                if (c != null && c.renderMode != RenderMode.ScreenSpaceOverlay
                    && c.sortingLayerID == layer && order >= c.sortingOrder) order = c.sortingOrder - 1;
            _canvas.sortingLayerID = layer;
            _canvas.sortingOrder = order;
            float distance = scrollCanvas != null && scrollCanvas.renderMode == RenderMode.ScreenSpaceCamera
                ? scrollCanvas.planeDistance : 10f;
            // The plane is kept strictly inside the camera's clip range, or the canvas would be
            // clipped away.
            _canvas.planeDistance = Mathf.Clamp(distance, cam.nearClipPlane + 0.01f, cam.farClipPlane - 0.01f);
            if (!_loggedSorting) {
                _loggedSorting = true;
                ModLog.Info($"Score drawn on camera {cam.name}, sorting layer {SortingLayer.IDToName(layer)} order {order} "
                    + $"(scroll {(scrollCanvas != null ? scrollCanvas.sortingOrder.ToString() : "?")}, tooltip canvases "
                    + $"{string.Join(", ", _tooltipCanvases.ConvertAll(c => c == null ? "?" : $"{c.name} {c.renderMode} {SortingLayer.IDToName(c.sortingLayerID)}/{c.sortingOrder}"))}).");
            }
        }

        /// <summary>
        /// Resize the whole widget to the width the band and the scale allow: the two
        /// boxes either side of the times, the result box across the whole width, and
        /// the stamp above it.
        /// </summary>
        void LayoutWidget(float width) {
            _layoutWidth = width;
            _root.sizeDelta = new Vector2(width, BoxHeight);
            // A width of 312 gives boxes (312 - 48) / 2 = 132 wide, centred 24 + 66 = 90 either
            // side of the middle. Each box is never narrower than 40.
            float boxWidth = Mathf.Max(40, (width - TimesGap) / 2f);
            float offset = TimesGap / 2f + boxWidth / 2f;
            _pegs.Layout(new Vector2(-offset, 0), new Vector2(boxWidth, BoxHeight));
            _damage.Layout(new Vector2(offset, 0), new Vector2(boxWidth, BoxHeight));
            _timesRect.anchoredPosition = new Vector2(0, TimesDrop);
            _timesRect.sizeDelta = new Vector2(TimesGap, BoxHeight);
            _result.Layout(Vector2.zero, new Vector2(width, BoxHeight));
            _overkill.Layout(new Vector2(0, 59), new Vector2(width * 0.9f, 44));
        }

        /// <summary>
        /// After the score has laid itself out, move the game's own elements lower by
        /// however far the boss bar would reach into the score's space, easing in and
        /// back out.
        /// </summary>
        void LateUpdate() {
            float target = 0f;
            if (_root.gameObject.activeSelf && BattleController.IsBossBattle
                && TryBossBarTop(out float barTop)) {
                var corners = new Vector3[4];
                _root.GetWorldCorners(corners);
                // barTop is measured with the current shift already applied, so adding _shift back
                // gives where the bar would sit unshifted. The shift needed is how far that lies
                // above scoreTop less a clearance of 1.2% of the screen height, about 13 px at
                // 1080.
                float scoreTop = RectTransformUtility.WorldToScreenPoint(CanvasCamera, corners[0]).y;
                float clearance = Screen.height * BossBarGap;
                target = Mathf.Max(0, barTop + _shift - (scoreTop - clearance));
            }
            // The Lerp factor 1 - exp(-10·dt) keeps the easing the same at any frame rate, about
            // 0.15 of the gap per frame at 60 fps. Below half a pixel with no target it snaps to
            // zero, so the ease-out ends instead of creeping forever.
            _shift = target <= 0 && _shift < 0.5f ? 0
                : Mathf.Lerp(_shift, target, 1f - Mathf.Exp(-ShiftSpeed * Time.unscaledDeltaTime));
            // A shift whose element was destroyed triggers a rescan at once, without waiting for
            // the one-second timer.
            if (Time.unscaledTime >= _nextShiftSearch || _shifts.Exists(s => !s.Alive)) {
                _nextShiftSearch = Time.unscaledTime + 1f;
                FindShiftTargets();
            }
            foreach (var shift in _shifts) shift.Apply(_shift);
            if (_shift > 0f && !_loggedShift) {
                _loggedShift = true;
                ModLog.Info($"Moved down to make room for the score (target {target:0}px): "
                    + string.Join(", ", _shifts.ConvertAll(s => s.Target != null ? s.Target.name : "?")));
            }
        }

        /// <summary>
        /// The game's own elements that are shifted: the boss bar, the upcoming-enemy view
        /// and the scroll with its parts. Looked up again every second and whenever a
        /// shifted element has gone.
        /// </summary>
        void FindShiftTargets() {
            _shifts.RemoveAll(s => !s.Alive);
            var candidates = new List<Transform>();
            if (_bossBars != null) candidates.Add(_bossBars.transform);
            var locator = FindObjectOfType<PeglinUtils.Locators.UpcomingEnemyViewLocator>();
            if (locator != null) candidates.Add(locator.transform);
            var scroll = FindScroll();
            if (scroll != null) {
                candidates.Add(scroll.transform);
                if (scroll._scrollAnim != null) candidates.Add(scroll._scrollAnim.transform);
                if (scroll._mask != null) candidates.Add(scroll._mask.transform);
            }
            foreach (var candidate in candidates) {
                // One shift per hierarchy subtree; shifting both a panel and a descendant
                // would move that subtree twice.
                if (candidates.Exists(other => other != candidate && candidate.IsChildOf(other))) continue;
                // Skip a candidate already shifted; shifts on its descendants give way to one on it.
                if (_shifts.Exists(s => s.Target == candidate)) continue;
                // The new shift on the ancestor moves these descendants too, so their own shifts
                // are restored and dropped first, or they would move twice.
                foreach (var child in _shifts.FindAll(s => s.Target.IsChildOf(candidate))) {
                    child.Restore();
                    _shifts.Remove(child);
                }
                _shifts.Add(new ScreenShift(candidate));
            }
        }

        /// <summary>
        /// The highest visible pixel of the boss bar, in screen coordinates (y up).
        /// False while no bar is showing or it can't be found.
        /// </summary>
        bool TryBossBarTop(out float top) {
            // MinValue marks "nothing found". The result is false when no bar graphic is visible.
            top = float.MinValue;
            if (_bossBars == null) {
                try { _bossBars = GameObject.FindGameObjectWithTag("BossHealthBar"); }
                // The tag may not be defined.
                catch (UnityException) { _bossBars = null; }
                if (_bossBars == null) return false;
                // Forces a rescan on this LateUpdate so the newly found bar is among the shifted
                // elements straight away.
                _nextShiftSearch = 0;
            }
            var corners = new Vector3[4];
            foreach (var group in _bossBars.GetComponentsInChildren<CanvasGroup>(false)) {
                // Nearly transparent groups don't count toward the bar's height.
                if (group.alpha < 0.05f) continue;
                var camera = ScreenShift.CameraFor(group.transform);
                foreach (var graphic in group.GetComponentsInChildren<Graphic>(false)) {
                    graphic.rectTransform.GetWorldCorners(corners);  // bottom-left, top-left, top-right, bottom-right
                    top = Mathf.Max(top, RectTransformUtility.WorldToScreenPoint(camera, corners[1]).y);
                }
            }
            return top > float.MinValue;
        }

        bool ScrollVisible() {
            var scroll = FindScroll();
            // With no scroll found, the scroll is treated as visible.
            return scroll == null || scroll.isActiveAndEnabled;
        }

        /// <summary>The game's own font for the score's text: the scroll's, or else the first
        /// non-default font on screen, looked for every half second until one is applied.</summary>
        void ApplyFont() {
            TMP_FontAsset found = null;
            var scroll = FindScroll();
            var text = scroll != null ? scroll.GetComponentInChildren<TMP_Text>(true) : null;
            if (text != null) found = text.font;
            // The scroll's font is checked every frame. The wider search runs every half second,
            // and only until a font has been applied once.
            if (found == null && !_fontApplied && Time.unscaledTime >= _nextFontSearch) {
                _nextFontSearch = Time.unscaledTime + 0.5f;
                foreach (var tmp in Object.FindObjectsOfType<TextMeshProUGUI>())
                    if (tmp.font != null && tmp.font != TMP_Settings.defaultFontAsset
                        && !tmp.transform.IsChildOf(transform)) { found = tmp.font; break; }
            }
            // The font is reapplied only when it differs from the one in use.
            if (found == null || (_fontApplied && found == GameFont)) return;
            _pegs.SetFont(found);
            _damage.SetFont(found);
            _result.SetFont(found);
            _times.font = found;
            _overkill.SetFont(found);
            _tooltip.SetFont(found);
            GameFont = found;
            _fontApplied = true;
        }

        // -- small helpers -------------------------------------------------------------

        static long PlayerMaxHealth(Battle.BattleController battle) {
            var health = battle.PlayerHealthController;
            // Rounded up, so a max health of 99.5 becomes 100.
            return health != null ? (long)Mathf.Ceil(health.MaxHealth) : 0;
        }

        static long ToughestEnemyOnScreen(bool bossOnly) {
            float max = 0;
            foreach (var enemy in Object.FindObjectsOfType<Battle.Enemies.Enemy>()) {
                // Barricades don't count as the fight's biggest threat.
                if (enemy is BarricadeEnemy) continue;
                if (bossOnly && !enemy.enemyTypes.HasFlag(Battle.Enemies.Enemy.EnemyType.Boss)) continue;
                max = Mathf.Max(max, enemy.maxHealth);
            }
            // Zero when no enemy qualifies.
            return (long)Mathf.Ceil(max);
        }

        static double MoveTowards(double current, double target, double maxDelta)
            => System.Math.Abs(target - current) <= maxDelta ? target : current + System.Math.Sign(target - current) * maxDelta;
    }
}
