/*
 * Shifts a transform down by screen pixels and back. Apply keeps the unshifted position as a base,
 * and CameraFor supplies the camera that turns pixels into world distance.
 */
using UnityEngine;

namespace PeglinBalatroScore
{
    internal class ScreenShift
    {
        private readonly Transform _target;
        private Vector3 _base;
        private Vector3 _lastSet;
        private bool _hasBase;

        public ScreenShift(Transform target) { _target = target; }

        public bool Alive => _target != null;
        public Transform Target => _target;

        public void Apply(float pixels)
        {
            if (_target == null) return;
            var current = _target.position;
            // Re-based when something else moved the transform since the last Apply, so a shift is
            // taken from its new place instead of stacking on an old one or undoing that move.
            if (!_hasBase || current != _lastSet)
            {
                _base = current;
                _hasBase = true;
            }
            var target = pixels <= 0f ? _base : ShiftedDown(_base, pixels);
            _target.position = target;
            _lastSet = target;
        }

        public void Restore() { Apply(0f); }

        private Vector3 ShiftedDown(Vector3 world, float pixels)
        {
            var cam = CameraFor(_target);
            // An overlay canvas gives no camera, and its world units are screen pixels, so the
            // pixels come straight off y.
            if (cam == null) return world - new Vector3(0f, pixels, 0f);
            var onScreen = cam.WorldToScreenPoint(world);
            onScreen.y -= pixels;
            return cam.ScreenToWorldPoint(onScreen);
        }

        internal static Camera CameraFor(Transform transform)
        {
            var canvas = transform.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                canvas = canvas.rootCanvas;
                if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
            return Camera.main;
        }
    }
}
