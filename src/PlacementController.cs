using System.Collections.Generic;
using UnityEngine;

namespace PlacementPlus {

    public class PlacementController : MonoBehaviour {
        // True while PlacementPlus internally picks up an item to convert it to a carried
        // object (hand -> moving), so patches treat it as OUR pickup, not the player's.
        internal static bool HandEntryInProgress;

        // When a hand-placed item is dropped this holds it, and the next Update dumps its state.
        internal static Interactable PendingDiag;

        public PlacementController(System.IntPtr ptr) : base(ptr) { }

        // Watch-list for the diag: an item keeps being sampled for a few frames after it is
        // dropped, so a later reparent can still be seen.
        private sealed class Watch { public Interactable inter; public int start, stage; }
        private static readonly List<Watch> _watch = new List<Watch>();

        internal static void WatchAfterPutback(Interactable inter) {
            try {
                if (inter != null) _watch.Add(new Watch { inter = inter, start = Time.frameCount, stage = 0 });
            } catch { }
        }

        private static void TickWatch() {
            try {
                int now = Time.frameCount;
                // Samples are taken 15, 45 and 90 frames after the drop, then the entry is dropped
                // from the list.
                int[] schedule = { 15, 45, 90 };   // frames after drop
                // Iterating backwards keeps indices valid while finished or destroyed entries are
                // removed.
                for (int i = _watch.Count - 1; i >= 0; i--) {
                    Watch w = _watch[i];
                    if (w.inter == null) { _watch.RemoveAt(i); continue; }
                    // A while loop so that several due stages fire in one frame if frames were
                    // skipped; each stage fires once.
                    while (w.stage < schedule.Length && now - w.start >= schedule[w.stage]) {
                        Diag.DumpPhysState("PB+" + schedule[w.stage] + "f", w.inter);
                        w.stage++;
                    }
                    if (w.stage >= schedule.Length) _watch.RemoveAt(i);
                }
            } catch { }
        }

        // Layer mask used by the surface-clearance overlap and ray casts.
        const int SurfaceMask = 1 << 29;

        static PlacementController _inst;
        bool _active;
        Interactable _target;
        InteractableController _ctrl;
        int _targetId = -1;            // saved item id for the active session
        Vector3 _anchor, _euler;
        int _axis;            // 0 Yaw, 1 Pitch, 2 Roll
        bool _fromHand;       // entered from a held slot (right-click path)
        Player _lastPlayer;
        static bool _shutterResyncDone;   // one-shot per session: re-evaluate apartment
                                          // shutters once interactables are registered

        // Copied rotation (shared, static so it survives entry/exit cycles).
        // Global rather than per-item: lets you copy a bed's angle and paste it
        // onto others.
        internal static Vector3? CopiedEuler;

        // Fixture move-away offset. Reset when the fixture placement mode turns on,
        // so a leftover offset from an earlier session never carries over.
        internal static float FixtureOffsetX, FixtureOffsetZ;
        bool _fixtureWas;

        internal static bool ModeActive => _inst != null && _inst._active;

        // Config may not be bound yet when the dump runs.
        internal static bool Verbose => PlacementConfig.Enabled?.Value ?? false;

        // Compact text form of a vector for the log.
        internal static string V(Vector3 v) => $"({v.x:0.##},{v.y:0.##},{v.z:0.##})";

        // Identify the thing we're moving by its prefab preset name.
        internal static string PresetName(Interactable inter) {
            try {
                return inter != null && inter.preset != null ? inter.preset.name : "?";
            } catch { return "?"; }
        }

        void Awake() => _inst = this;

        void OnDestroy() { if (_inst == this) _inst = null; }

        void Update() {
            try {
                // The pending item is cleared before the dump, so a failing dump never repeats
                // next frame.
                if (PendingDiag != null) { var d = PendingDiag; PendingDiag = null; Diag.DumpAnchors("PUTBACK-NEXTFRAME", d); }
                if (_watch.Count > 0) TickWatch();   // sample just-dropped items
                var player = Player.Instance;
                // New session (loaded save / reboot): reset the per-session state.
                if (player != _lastPlayer) {
                    _lastPlayer = player;
                    HandEntryInProgress = false;
                    _shutterResyncDone = false;
                    _frozenHealDone = false;
                    if (_active) Exit(false);
                }
                if (!_shutterResyncDone && player != null) {
                    try {
                        // Shutters are only resynced once play has started, when interactables are
                        // registered; a failure still sets the flag so it is not retried every
                        // frame.
                        if (SessionData.Instance != null && SessionData.Instance.startedGame && Gate.InPlay()) {
                            _shutterResyncDone = true;
                            ApartmentShutters.ResyncAll();   // now that interactables are live
                        }
                    } catch { _shutterResyncDone = true; }
                }
                if (!_frozenHealDone && player != null) {
                    try {
                        if (SessionData.Instance != null && SessionData.Instance.startedGame && Gate.InPlay()) {
                            _frozenHealDone = true;
                            HealFrozenSaves();
                        }
                    } catch { _frozenHealDone = true; }
                }
                var paC = PlayerApartmentController.Instance;
                if (paC != null && paC.furniturePlacementMode) { // fixture placement
                    // The fixture offset is cleared only on the frame the mode turns on.
                    if (!_fixtureWas) { FixtureOffsetX = 0; FixtureOffsetZ = 0; _fixtureWas = true; }
                    if (_active) Exit(false);   // never carry furniture across modes
                    if (PlacementConfig.FixtureMoveAway?.Value ?? true) HandleFixtureNudge();
                    // While fixture mode is on, precision placement keys are not handled at all.
                    return;
                }
                _fixtureWas = false;
                if (!(PlacementConfig.PrecisionPlacement?.Value ?? true)) { if (_active) Exit(false); return; }

                if (!_active) {
                    if (Input.GetKeyDown(PlacementConfig.EnterKey.Value)) TryEnter();
                    return;
                }
                if (!Gate.InPlay() || Gate.TextOrPopupActive()) { Exit(false); return; }
                var co = InteractionController.Instance?.carryingObject;
                // The session ends if the player is no longer carrying the same controller the
                // session started with.
                if (co == null || _ctrl == null || co != _ctrl) { Exit(false); return; }
                HandleKeys();
            } catch {
                // Any error closes the session rather than leaving the item posed by a broken
                // state.
                try { Exit(false); } catch { }
            }
        }

        // Runs after the game has set the carry transform each frame, so our pose wins.
        void LateUpdate() {
            // Nothing is posed when no session is open, so the game's own carry pose stands.
            if (!_active || _ctrl == null) return;
            try {
                // The alternative physics parent is moved when it exists, since that is the
                // transform that holds the carried item.
                Transform t = _ctrl.alternativePhysicsParent != null
                    ? _ctrl.alternativePhysicsParent : _ctrl.transform;
                t.SetPositionAndRotation(_anchor, Quaternion.Euler(_euler));
            } catch { Exit(false); }
        }

        void TryEnter() {
            if (Gate.TextOrPopupActive() || Gate.VanillaDecorActive() || !Gate.InPlay()) return;
            var ii = InteractionController.Instance;
            if (ii == null) return;
            // A carried object takes priority over the selected slot.
            if (ii.carryingObject != null) { EnterFromCarry(ii.carryingObject); return; }
            var slot = BioScreenController.Instance?.selectedSlot;
            var held = slot?.GetInteractable();
            if (held != null) EnterFromHand(held);
        }

        void EnterFromCarry(InteractableController co) {
            _ctrl = co;
            _target = co.interactable;
            _targetId = _target != null ? _target.id : -1;
            _fromHand = false;
            Transform pp = co.alternativePhysicsParent != null ? co.alternativePhysicsParent : co.transform;
            _anchor = InitialAnchor(co);
            _euler = pp.eulerAngles;
            _axis = 0;
            _active = true;
            Announce();
        }

        void EnterFromHand(Interactable held) {
            try {
                var slot = BioScreenController.Instance.selectedSlot;
                HandEntryInProgress = true;          // our pickup, not the player's
                bool reloc = false;
                // The original relocation flag is read first so only items that had it get it
                // back.
                try { reloc = held.IsSpawnPositionRelevent(); } catch { }
                try {
                    // Stop relocation while we hold it.
                    try { held.SetSpawnPositionRelevent(false); } catch { }
                    // The slot is emptied while the entry flag is set, so patches see this as an
                    // internal pickup.
                    FirstPersonItemController.Instance.EmptySlot(slot, false, false, false, false);
                } finally {
                    // ALWAYS restore, or a cancel strands the item "not spawn-relevant",
                    // which the save filter rejects.
                    HandEntryInProgress = false;
                    try { if (reloc) held.SetSpawnPositionRelevent(true); } catch { }
                }
                // The pickup runs after the finally block, so the spawn flag is already restored.
                ActionController.Instance.PickUp(held, Player.Instance.currentNode, Player.Instance);
                // Make it a physics pickup so it is carried like any moved object.
                try { held.SetPhysicsPickupState(true, Player.Instance, true, false); } catch { }
                var co = InteractionController.Instance.carryingObject;
                // When no carried controller appeared, the item is handed back to the hand and no
                // session opens.
                if (co == null || co.interactable == null) {
                    Plugin.Logger.LogWarning("[PlacementPlus] could not convert the held item to a carried object; returning it to the hand.");
                    try { FirstPersonItemController.Instance.PickUpItem(held, true, false, true, true, true); } catch { }
                    return;
                }
                _ctrl = co; _target = co.interactable; _targetId = _target.id;
                _fromHand = true;
                _anchor = InitialAnchor(co);
                Transform pp = co.alternativePhysicsParent != null ? co.alternativePhysicsParent : co.transform;
                _euler = pp.eulerAngles;
                _axis = 0;
                _active = true;
                Announce();
            } catch (System.Exception e) {
                Plugin.Logger.LogWarning($"[PlacementPlus] enter-from-hand failed: {e.Message}");
            }
        }

        void HandleKeys() {
            float step = 0.1f, rotStep = 15f;
            bool coarse = Input.GetKey(PlacementConfig.CoarseMod.Value);
            bool fine = Input.GetKey(PlacementConfig.FineMod.Value);
            // Coarse wins over fine if both are held; steps are 0.3m/45 degrees, 0.01m/1 degree,
            // or 0.1m/15 degrees by default.
            if (coarse) { step = 0.3f; rotStep = 45f; }
            else if (fine) { step = 0.01f; rotStep = 1f; }

            Vector3 f = FlatForward(), r = FlatRight();
            if (Repeat(PlacementConfig.NudgeForward.Value)) MoveAnchor(f * step);
            if (Repeat(PlacementConfig.NudgeBack.Value))    MoveAnchor(-f * step);
            if (Repeat(PlacementConfig.NudgeRight.Value))   MoveAnchor(r * step);
            if (Repeat(PlacementConfig.NudgeLeft.Value))    MoveAnchor(-r * step);
            if (Repeat(PlacementConfig.NudgeUp.Value))      MoveAnchor(Vector3.up * step);
            if (Repeat(PlacementConfig.NudgeDown.Value))    MoveAnchor(Vector3.down * step);

            if (Repeat(PlacementConfig.RotateCCW.Value)) RotateAxis(-rotStep);
            if (Repeat(PlacementConfig.RotateCW.Value))  RotateAxis(rotStep);

            if (Input.GetKeyDown(PlacementConfig.CycleAxis.Value)) {
                _axis = (_axis + 1) % 3;
                // With pitch and roll off, cycling always lands back on yaw.
                if (!(PlacementConfig.AllowPitchRoll?.Value ?? true)) _axis = 0;   // yaw only
                Plugin.Logger.LogInfo("[PlacementPlus] rotation axis: " + AxisName());
            }
            // Reset/level: rotation back to upright (yaw snapped to 45 degrees).
            if (Input.GetKeyDown(PlacementConfig.Reset.Value))
                _euler = new Vector3(0f, Mathf.Round(_euler.y / 45f) * 45f, 0f);
            // Copy the current rotation; paste it onto the item being placed.
            if (Input.GetKeyDown(PlacementConfig.CopyRot.Value)) {
                CopiedEuler = _euler;
                Plugin.Logger.LogInfo($"[PlacementPlus] copied rotation {V(_euler)}");
            }
            // Paste does nothing until a rotation has been copied.
            if (Input.GetKeyDown(PlacementConfig.PasteRot.Value) && CopiedEuler.HasValue) {
                _euler = CopiedEuler.Value;
                Plugin.Logger.LogInfo($"[PlacementPlus] pasted rotation {V(_euler)}");
            }

            // Confirm returns at once, so the same frame cannot also cancel.
            if (Input.GetKeyDown(PlacementConfig.Confirm.Value)) { Confirm(); return; }
            if (Input.GetKeyDown(PlacementConfig.EnterKey.Value)) Exit(false);  // cancel
        }

        // Decor fixtures hug their wall. Move them off it instead: forward/back =
        // away from / back to the wall, left/right = sideways, the coarse key
        // triples the step, reset returns. Runs only while the game's fixture
        // placement mode is on.
        void HandleFixtureNudge() {
            if (Gate.TextOrPopupActive()) return;
            // The coarse step is three times the normal 0.3m.
            float step = Input.GetKey(PlacementConfig.CoarseMod.Value) ? 0.9f : 0.3f;
            if (Repeat(PlacementConfig.NudgeForward.Value)) FixtureOffsetZ += step;
            if (Repeat(PlacementConfig.NudgeBack.Value))    FixtureOffsetZ -= step;
            if (Repeat(PlacementConfig.NudgeRight.Value))   FixtureOffsetX += step;
            if (Repeat(PlacementConfig.NudgeLeft.Value))    FixtureOffsetX -= step;
            if (Input.GetKeyDown(PlacementConfig.Reset.Value)) { FixtureOffsetX = 0; FixtureOffsetZ = 0; }
            // Into the wall is limited to 0.9m; away and sideways up to the max distance.
            FixtureOffsetZ = Mathf.Clamp(FixtureOffsetZ, -0.9f,
                Mathf.Max(1f, PlacementConfig.MaxDistance?.Value ?? 10f));
            FixtureOffsetX = Mathf.Clamp(FixtureOffsetX,
                -Mathf.Max(1f, PlacementConfig.MaxDistance?.Value ?? 10f),
                Mathf.Max(1f, PlacementConfig.MaxDistance?.Value ?? 10f));
        }

        void MoveAnchor(Vector3 delta) {
            _anchor += delta;
            try {
                Vector3 cam = Player.Instance.cam.transform.position;
                float limit = Mathf.Max(1f, PlacementConfig.MaxDistance?.Value ?? 10f);
                Vector3 off = _anchor - cam;
                // The anchor is pulled back onto a sphere around the camera; with a limit of 10
                // and an offset of 12, it lands 10m away along the same line.
                if (off.magnitude > limit) _anchor = cam + off.normalized * limit;
            } catch { }
        }

        void RotateAxis(float deg) {
            Vector3 e = _euler;
            bool allowPR = PlacementConfig.AllowPitchRoll?.Value ?? true;
            if (_axis == 0 || !allowPR) e.y += deg;        // yaw
            else if (_axis == 1) e.x += deg;                // pitch
            else e.z += deg;                                // roll
            _euler = e;
        }

        void Confirm() {
            if (_ctrl == null || _target == null) { Exit(false); return; }
            try {
                Transform pp = _ctrl.alternativePhysicsParent != null
                    ? _ctrl.alternativePhysicsParent : _ctrl.transform;
                // The pose is applied before clearance so the hull is measured at the previewed
                // position.
                pp.SetPositionAndRotation(_anchor, Quaternion.Euler(_euler));
                // Lift the item out of a surface it has sunk into.
                if (PlacementConfig.SurfaceClearance?.Value ?? true) {
                    Vector3 lift = ComputeClearance(_ctrl, _anchor);
                    if (lift != Vector3.zero) {
                        _anchor += lift;
                        pp.SetPositionAndRotation(_anchor, Quaternion.Euler(_euler));
                        if (Verbose)
                            Plugin.Logger.LogWarning($"[PlacementPlus] surface-clearance lifted {PresetName(_target)} by {V(lift)} -> {V(_anchor)}");
                    }
                }
                ActionController.Instance.PutDown(_target, Player.Instance.currentNode, Player.Instance);
                // Restore the real final placement in case PutDown re-homed pos/rot.
                pp.SetPositionAndRotation(_anchor, Quaternion.Euler(_euler));
                // Zero the velocity captured while carrying, so the released item
                // does not drift off.
                try {
                    if (_ctrl.rb != null) { _ctrl.rb.velocity = Vector3.zero; _ctrl.rb.angularVelocity = Vector3.zero; }
                } catch { }
                // Physics off + controller disabled freezes the item at our pose.
                _ctrl.SetPhysics(false, null);
                _ctrl.enabled = false;
                _target.MoveInteractable(_anchor, _euler, true);
                _target.SetSpawnPositionRelevent(true);
                // The pose is set once more after MoveInteractable, which may also change the
                // transform.
                pp.SetPositionAndRotation(_anchor, Quaternion.Euler(_euler));
                // Record the frozen pose so the item stays where it was placed.
                FrozenMark.SetFrozen(_target, _anchor, _euler);
                // Interactable.force keeps the item in the save.
                try { _target.force = true; } catch { }
                // Clear the trash marking so the dropped item is not cleaned up.
                try { _target.MarkAsTrash(false, false, 0f); } catch { }
                if (Verbose) {
                    Vector3 altPos = _ctrl.alternativePhysicsParent != null
                        ? _ctrl.alternativePhysicsParent.position : _ctrl.transform.position;
                    Plugin.Logger.LogWarning(
                        "[PlacementPlus] FROZE " + PresetName(_target)
                        + ": anchor=" + V(_anchor) + " euler=" + V(_euler)
                        + " ctrlPos=" + V(_ctrl.transform.position) + " altParent=" + V(altPos)
                        + " wPos=" + V(_target.wPos));
                }
                Diag.DumpAnchors("FROZE", _target);
                Plugin.Logger.LogInfo("[PlacementPlus] placed item at the previewed pose.");
            } catch (System.Exception e) {
                Plugin.Logger.LogWarning($"[PlacementPlus] confirm failed: {e.Message}");
            }
            // Exit runs even if confirm threw, so a failed place still closes the session.
            Exit(true);
        }

        // Heal pass, once per session: frozen items from earlier builds get their
        // save flag (force) back and lose any trash marking.
        static bool _frozenHealDone;

        static void HealFrozenSaves() {
            var dir = CityData.Instance?.interactableDirectory;
            if (dir == null) return;
            int n = 0;
            for (int i = 0; i < dir.Count; i++) {
                Interactable x;
                try { x = dir[i]; } catch { continue; }
                if (x == null) continue;
                try {
                    if (!FrozenMark.IsFrozen(x)) continue;
                    if (!x.force) { x.force = true; n++; }
                    // A negative mtr is taken as not marked, so only items with a trash value are
                    // cleared.
                    if (x.mtr >= 0f) x.MarkAsTrash(false, false, 0f);   // clear trash flags only
                } catch { }
            }
            if (n > 0) Plugin.Logger.LogWarning(
                $"[PlacementPlus] save-eligibility heal: re-forced {n} frozen item(s) from an earlier build.");
        }

        void Exit(bool placed) {
            // Fields are copied first because they are cleared before the return-to-hand step uses
            // them.
            bool fromHand = _fromHand;
            var target = _target;
            _active = false;
            _target = null;
            _ctrl = null;
            _fromHand = false;
            _axis = 0;
            _targetId = -1;
            // Only a cancelled hand session drops the carried item and returns it to the hand;
            // carried sessions just end.
            if (!placed && fromHand && target != null) {
                try {
                    var ic = InteractionController.Instance?.carryingObject;
                    if (ic != null) ic.DropThis(false);
                    FirstPersonItemController.Instance.PickUpItem(target, true, false, true, true, true);
                } catch (System.Exception e) {
                    Plugin.Logger.LogWarning($"[PlacementPlus] return-to-hand failed: {e.Message}");
                }
            }
        }

        bool Repeat(KeyCode k) {
            float now = Time.unscaledTime;
            // A fresh press fires at once and holds off repeat for 0.35s; while held it then fires
            // every 0.05s.
            if (Input.GetKeyDown(k)) { _repeatAt[k] = now + 0.35f; return true; }
            if (Input.GetKey(k)) {
                // A key held before this tracking saw its press still waits 0.35s from now before
                // repeating.
                if (!_repeatAt.TryGetValue(k, out var t)) _repeatAt[k] = t = now + 0.35f;
                if (now >= t) { _repeatAt[k] = now + 0.05f; return true; }
            }
            return false;
        }
        /// <summary>
        /// Unscaled time keeps repeat working while the game is paused or slowed.
        /// </summary>
        readonly Dictionary<KeyCode, float> _repeatAt = new Dictionary<KeyCode, float>();

        static Vector3 FlatForward() {
            Vector3 f = Player.Instance.cam.transform.forward; f.y = 0f;
            // Looking straight up or down leaves no horizontal component, so world forward is
            // used.
            return f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward;
        }
        static Vector3 FlatRight() {
            Vector3 r = Player.Instance.cam.transform.right; r.y = 0f;
            return r.sqrMagnitude > 0.0001f ? r.normalized : Vector3.right;
        }
        static Vector3 InitialAnchor(InteractableController co) {
            try {
                Transform cam = Player.Instance.cam.transform;
                // When the camera looks at something within 4m, the anchor sits on that hit,
                // raised along the normal by half the item's height, at least 5cm.
                if (Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, 4f, Toolbox.Instance.heldObjectsObjectsLayerMask)) {
                    float lift = 0.05f;
                    try { lift = Mathf.Max(0.05f, co.colliderExtents.y); } catch { }
                    return hit.point + hit.normal * lift;
                }
                // With no hit, the anchor is 1.5m in front of the camera.
                return cam.position + cam.forward * 1.5f;
            } catch {
                try { Transform cam = Player.Instance.cam.transform; return cam.position + cam.forward * 1.5f; }
                catch { return Vector3.zero; }
            }
        }

        // ---- Surface clearance -------------------------------------------------------------
        // Builds the item's world-space hull from its renderers, and when it overlaps the
        // surface layer, pushes it out along the normals of nearby flat surfaces.
        Vector3 ComputeClearance(InteractableController ctrl, Vector3 anchor) {
            try {
                if (ctrl == null) return Vector3.zero;
                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<Renderer> all = ctrl.GetComponentsInChildren<Renderer>(true);
                if (all == null || all.Length == 0) return Vector3.zero;
                List<Vector3[]> cornerSets = new List<Vector3[]>();
                // The hull's bounds; each renderer corner below widens min and max.
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int ri = 0; ri < all.Length; ri++) {
                    Renderer r = all[ri];
                    if (r == null || !r.enabled) continue;
                    // Renderers on layer 30 are left out of the hull.
                    if (r.gameObject.layer == 30) continue;
                    MeshRenderer mr = r.TryCast<MeshRenderer>();
                    SkinnedMeshRenderer smr = mr == null ? r.TryCast<SkinnedMeshRenderer>() : null;
                    if (mr == null && smr == null) continue;
                    Bounds lb = r.localBounds;
                    Vector3 ext = lb.extents, cen = lb.center;
                    // Renderers with no volume add no corners.
                    if (ext.x <= 0f && ext.y <= 0f && ext.z <= 0f) continue;
                    // Renderers over 5m half-extent on any axis are ignored so one oversized mesh
                    // cannot swamp the hull.
                    if (ext.x > 5f || ext.y > 5f || ext.z > 5f) continue;
                    // Skinned meshes report local bounds relative to their root bone, so that
                    // bone's matrix is used when present.
                    Matrix4x4 m = (smr != null && smr.rootBone != null ? smr.rootBone : r.transform).localToWorldMatrix;
                    // Skip renderers whose centre lies more than 2m from the anchor.
                    Vector3 renderCenterWorld = m.MultiplyPoint3x4(cen);
                    // Only renderers whose centre is within 2m of the anchor count; 4.0 is that
                    // distance squared, so a child mesh parked far away cannot inflate the hull.
                    if ((renderCenterWorld - anchor).sqrMagnitude > 4.0f) continue;
                    Vector3[] cs = new Vector3[8]; int ci = 0;
                    for (int sx = -1; sx <= 1; sx += 2)
                        for (int sy = -1; sy <= 1; sy += 2)
                            for (int sz = -1; sz <= 1; sz += 2) {
                                Vector3 c = m.MultiplyPoint3x4(new Vector3(cen.x + sx * ext.x, cen.y + sy * ext.y, cen.z + sz * ext.z));
                                cs[ci++] = c;
                                min = Vector3.Min(min, c); max = Vector3.Max(max, c);
                            }
                    cornerSets.Add(cs);
                }
                // Every renderer was filtered out, so there is no hull to test.
                if (cornerSets.Count == 0) return Vector3.zero;
                Vector3 center = (min + max) * 0.5f;
                // The 1mm padding keeps a flat (zero-thickness) hull from giving the overlap box a
                // zero extent.
                Vector3 extn = (max - min) * 0.5f + new Vector3(0.001f, 0.001f, 0.001f);
                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<Collider> cols = Physics.OverlapBox(center, extn, Quaternion.identity, SurfaceMask, QueryTriggerInteraction.Ignore);
                // Without any overlap on the surface layer the item is not sunk into anything, so
                // the plane search is skipped entirely.
                if (cols == null || cols.Length == 0) return Vector3.zero;
                List<KeyValuePair<Vector3, Vector3>> planes = FindPlanes(anchor);
                if (planes.Count == 0) return Vector3.zero;
                Vector3 total = Vector3.zero;
                for (int fi = 0; fi < planes.Count; fi++) {
                    Vector3 n = planes[fi].Key, pp = planes[fi].Value;
                    float deep = float.MaxValue; Vector3 cp = Vector3.zero;
                    for (int ci = 0; ci < cornerSets.Count; ci++) {
                        Vector3[] cs = cornerSets[ci];
                        for (int k = 0; k < 8; k++) {
                            // Corners are offset by the push gathered so far, so each plane sees
                            // the item where earlier planes already moved it.
                            Vector3 x = cs[k] + total;
                            float d = Vector3.Dot(x - pp, n);
                            if (d < deep) { deep = d; cp = x; }
                        }
                    }
                    // The deepest corner below the plane gives the penetration: a corner 0.12m
                    // behind the plane yields deep = -0.12 and pen = 0.12.
                    float pen = -deep;
                    // Sinking of 0.05m or less is tolerated and gives no push, so items resting on
                    // a surface are not lifted every time.
                    if (pen <= 0.05f) continue;
                    // The ray starts just in front of the plane at the deepest corner and casts
                    // back onto it; no hit means that corner is not over this surface, so the
                    // plane is skipped.
                    if (!Physics.Raycast(cp + n * (pen + 0.02f), -n, out RaycastHit rh, pen + 0.015f,
                                         SurfaceMask, QueryTriggerInteraction.Ignore)) continue;
                    // The surface actually hit must face the same way as the plane (within about
                    // 25 degrees), otherwise a different face was found and no push is applied.
                    if (Vector3.Dot(rh.normal, n) < 0.9f) continue;
                    // Each push adds a 5mm margin, and later planes test corners shifted by the
                    // running total, so pushes along shared directions are not counted twice.
                    total += n * (pen + 0.005f);
                }
                if (total == Vector3.zero) return Vector3.zero;
                // Clamp the combined lift so an item shoved deep through a wall isn't
                // catapulted out.
                const float LiftCap = 0.5f;
                // Example: pushes of 0.4 up and 0.4 sideways total about 0.57m, which is scaled
                // down to 0.5m along the same direction.
                if (total.magnitude > LiftCap) {
                    total = total.normalized * LiftCap;
                    if (Verbose)
                        Plugin.Logger.LogWarning(
                            $"[PlacementPlus] surface-clearance capped at {LiftCap}m "
                            + "(item pushed deep through a wall)");
                }
                return total;
            } catch (System.Exception e) {
                if (!_clearanceWarned) { _clearanceWarned = true; Plugin.Logger.LogWarning($"[PlacementPlus] surface-clearance disabled by error: {e.Message}"); }
                return Vector3.zero;
            }
        }
        static bool _clearanceWarned;

        // Surfaces to test against: one cast from the camera through the anchor, then one
        // short cast along each principal axis from the anchor. Capped at 3 planes.
        List<KeyValuePair<Vector3, Vector3>> FindPlanes(Vector3 anchor) {
            List<KeyValuePair<Vector3, Vector3>> planes = new List<KeyValuePair<Vector3, Vector3>>();
            try {
                Player p = Player.Instance;
                Transform camT = p != null && p.cam != null ? p.cam.transform : null;
                if (camT != null) {
                    Vector3 cam = camT.position;
                    // The camera cast runs 0.6m beyond the anchor so a surface just behind the
                    // item is still reached.
                    RayPlane(planes, cam, anchor - cam, Vector3.Distance(cam, anchor) + 0.6f, SurfaceMask);
                }
                RayPlane(planes, anchor, Vector3.right, 0.6f, SurfaceMask);
                RayPlane(planes, anchor, Vector3.left, 0.6f, SurfaceMask);
                RayPlane(planes, anchor, Vector3.up, 0.6f, SurfaceMask);
                RayPlane(planes, anchor, Vector3.down, 0.6f, SurfaceMask);
                RayPlane(planes, anchor, Vector3.forward, 0.6f, SurfaceMask);
                RayPlane(planes, anchor, Vector3.back, 0.6f, SurfaceMask);
            } catch { }
            return planes;
        }

        // One cast along `dir`; adds the hit plane (normal, point) to `list` unless an
        // almost identical plane is already there.
        static void RayPlane(List<KeyValuePair<Vector3, Vector3>> list, Vector3 origin, Vector3 dir,
                             float len, int mask) {
            try {
                // At most three planes are collected; with the camera cast made first, it wins
                // over the axis casts.
                if (list.Count >= 3 || dir.sqrMagnitude < 1e-6f) return;
                if (Physics.Raycast(origin, dir.normalized, out RaycastHit h, len, mask, QueryTriggerInteraction.Ignore)) {
                    Vector3 n = h.normal.normalized;
                    Vector3 pt = h.point;
                    for (int i = 0; i < list.Count; i++) {
                        // Planes facing within about 18 degrees of each other and less than 5cm
                        // apart count as the same surface and are not added twice.
                        if (Vector3.Dot(list[i].Key, n) > 0.95f)
                        {
                            if (Mathf.Abs(Vector3.Dot(pt - list[i].Value, list[i].Key)) < 0.05f) return;
                        }
                    }
                    list.Add(new KeyValuePair<Vector3, Vector3>(n, pt));
                }
            } catch { }
        }

        string AxisName() { return _axis == 0 ? "Yaw" : (_axis == 1 ? "Pitch" : "Roll"); }

        void Announce() {
            Plugin.Logger.LogInfo($"[PlacementPlus] precision place ON. Arrows move, PgUp/PgDn height, ,/. rotate, T axis, {PlacementConfig.Confirm.Value} place, {PlacementConfig.EnterKey.Value} cancel. Shift=coarse, Alt=fine.");
        }

        void OnGUI() {
            if (!(PlacementConfig.ShowOverlay?.Value ?? true)) return;
            try {
                string txt = null;
                float height = 210f;
                if (_active) {
                    string copied = CopiedEuler.HasValue ? V(CopiedEuler.Value) : "(none)";
                    txt = "PlacementPlus - precision place\n\n" +
                          "Move:   arrow keys\n" +
                          "Height:   " + PlacementConfig.NudgeUp.Value + " / " + PlacementConfig.NudgeDown.Value + "\n" +
                          "Rotate " + AxisName() + ":   " + PlacementConfig.RotateCCW.Value + " / " + PlacementConfig.RotateCW.Value + "\n" +
                          "Switch axis:   " + PlacementConfig.CycleAxis.Value + "  (yaw / pitch / roll)\n" +
                          "Steps:   " + PlacementConfig.CoarseMod.Value + " = big,  " + PlacementConfig.FineMod.Value + " = fine\n" +
                          "Rotation:   " + PlacementConfig.CopyRot.Value + " = copy,  " + PlacementConfig.PasteRot.Value + " = paste\n" +
                          "Stored rotation:   " + copied + "\n\n" +
                          PlacementConfig.Confirm.Value + " = place       " + PlacementConfig.EnterKey.Value + " = cancel";
                } else if ((PlacementConfig.FixtureMoveAway?.Value ?? true) && InNudgeableFixtureMode()) {
                    txt = "PlacementPlus - move furniture\n\n" +
                          "Away / closer:   Up / Down arrows\n" +
                          "Sideways:   Left / Right arrows\n" +
                          "Faster:   hold " + PlacementConfig.CoarseMod.Value + "  (snaps to the grid)\n" +
                          "Reset distance:   " + PlacementConfig.Reset.Value;
                    height = 128f;
                }
                if (txt == null) return;
                // The box is centred vertically; 210 or 128 px high depending on which list is
                // shown.
                float y = Screen.height * 0.5f - height * 0.5f;   // vertically centred
                GUI.Box(new Rect(16f, y, 340f, height), txt);
            } catch { }
        }

        // A fixture that can be nudged: not a wall piece and not wall-snapping.
        // With no fixture class selected it counts as nudgeable.
        static bool InNudgeableFixtureMode() {
            try {
                var paC = PlayerApartmentController.Instance;
                if (paC == null || !paC.furniturePlacementMode) return false;
                var fp = paC.furnPlacement;
                // With no fixture class data the fixture counts as nudgeable.
                if (fp == null || fp.preset == null || fp.preset.classes == null || fp.preset.classes.Count == 0)
                    return true;
                // Only the first class of the preset decides.
                var fc = fp.preset.classes[0];
                return fc != null && !fc.wallPiece && !fc.useWallSnappingInDecorMode;
            } catch { return false; }
        }
    }
}
