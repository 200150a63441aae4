/*
 * Two diagnostic dumps write warning-level log lines about a placed prop. One compares the
 * transforms the move path acts on with the spawned root and checks where each renderer sits in
 * the hierarchy. The other gathers frozen-pose distance, physics, collider, visibility, room and
 * ancestor state into one line. Both return at once unless PlacementController.Verbose is set and
 * the Interactable is non-null. Each wraps its reads in try/catch, so a failed read leaves a
 * default value or "?" in the text instead of throwing. The three small helpers print "-" for a
 * null transform.
 */
using UnityEngine;

namespace PlacementPlus
{
    internal static class Diag
    {
        // Dumps the prop's anchors (spawned root, controller, alternative physics parent) and
        // whether its renderers live under the transform the move path acts on.
        internal static void DumpAnchors(string tag, Interactable inter)
        {
            try
            {
                // When verbose logging is off, this returns before any Unity object is touched, so
                // a call costs only the flag check.
                if (!PlacementController.Verbose || inter == null) return;
                InteractableController c = inter.controller;
                Transform root = (inter.spawnedObject != null) ? inter.spawnedObject.transform : null;
                Transform ctrlT = (c != null) ? c.transform : null;
                // Without a controller, both alt and ctrlT are null, so moveT is null and every
                // later "under" check reports false.
                Transform alt = (c != null) ? c.alternativePhysicsParent : null;
                Transform moveT = (alt != null) ? alt : ctrlT; // what the move path actually moves
                string name = PlacementController.PresetName(inter);

                bool altNull = (alt == null);
                // A true result means the spawned object and the controller share a single
                // transform.
                bool rootIsCtrl = root != null && ctrlT != null && root == ctrlT;
                // Unity's IsChildOf also returns true when the two transforms are the same, so a
                // move target equal to the root counts as a child.
                bool tChildOfRoot = moveT != null && root != null && moveT.IsChildOf(root);
                Plugin.Logger.LogWarning("[PlacementPlus][DIAG " + tag + "] " + name + " altNull=" + altNull
                    + " rootIsCtrl=" + rootIsCtrl + " "
                    + "tChildOfRoot=" + tChildOfRoot
                    + " rootParent=" + ParentName(root)
                    + " ctrlParent=" + ParentName(ctrlT)
                    + " altParent=" + ParentName(alt));
                Plugin.Logger.LogWarning("[PlacementPlus][DIAG " + tag + "] " + name
                    + " rootPos=" + P(root) + " rootEul=" + E(root)
                    + " | ctrlPos=" + P(ctrlT) + " ctrlEul=" + E(ctrlT)
                    + " | altPos=" + P(alt) + " altEul=" + E(alt)
                    + " | wPos=" + PlacementController.V(inter.wPos));

                // Per-renderer: is each renderer under the move target?
                if (root != null)
                {
                    // Passing true includes inactive children, so hidden renderers are listed as
                    // well.
                    Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppArrayBase<Renderer> rends = root.GetComponentsInChildren<Renderer>(true);
                    int n = (rends != null) ? rends.Length : 0;
                    // At most 12 renderers are logged: a root with 30 renderers prints indices 0
                    // to 11 only.
                    for (int i = 0; i < n && i < 12; i++)
                    {
                        Renderer r = rends[i];
                        if (r == null) continue;
                        // This is also true for a renderer placed directly on moveT, not just one
                        // below it.
                        bool underT = moveT != null && r.transform.IsChildOf(moveT);
                        Plugin.Logger.LogWarning("[PlacementPlus][DIAG " + tag + "] " + name
                            + " rend[" + i + "]=" + r.name
                            + " underT=" + underT
                            + " center=" + PlacementController.V(r.bounds.center));
                    }
                }
            }
            catch { }
        }

        // Logs what decides whether the prop is visible and whether it sits at its stored frozen pose.
        internal static void DumpPhysState(string tag, Interactable inter)
        {
            try
            {
                if (!PlacementController.Verbose || inter == null) return;
                InteractableController c = inter.controller;
                Transform root = (inter.spawnedObject != null) ? inter.spawnedObject.transform : null;
                string name = PlacementController.PresetName(inter);

                // The value stays at -1, logged as "-1", when no frozen pose is stored or the
                // lookup throws.
                float distFromStored = -1f;
                // Gives the straight-line gap between the live wPos and the stored position;
                // stored (1,0,0) against wPos (1,0,3) gives 3.
                try { if (FrozenMark.TryGetPose(inter, out Vector3 sp, out _)) distFromStored = Vector3.Distance(inter.wPos, sp); }
                catch { }

                bool frozen = false;
                try { frozen = FrozenMark.IsFrozen(inter); } catch { }

                // Each of these defaults survives into the log if its own try fails, so one bad
                // read does not hide the others.
                string rbInfo = "rb=null";
                bool ctrlEnabled = false;
                string collInfo = "coll=?";
                if (c != null)
                {
                    try { ctrlEnabled = c.enabled; } catch { }
                    try
                    {
                        if (c.rb != null)
                            rbInfo = "rb[kin=" + c.rb.isKinematic + " grav=" + c.rb.useGravity
                                + " vel=" + c.rb.velocity.magnitude.ToString("0.##")
                                + " detect=" + c.rb.detectCollisions + "]";
                    }
                    catch { }
                    try
                    {
                        if (c.coll != null)
                            collInfo = "coll[en=" + c.coll.enabled + " trig=" + c.coll.isTrigger + "]";
                    }
                    catch { }
                }

                bool rootActive = false;
                int rendersOn = 0, rendersTotal = 0;
                bool onScreen = false;
                try { rootActive = inter.spawnedObject != null && inter.spawnedObject.activeInHierarchy; }
                catch { }
                try
                {
                    if (root != null)
                    {
                        var rends = root.GetComponentsInChildren<Renderer>(true);
                        // The total includes null entries that the loop skips, so they count in
                        // the denominator of rendersOn/total.
                        rendersTotal = (rends != null) ? rends.Length : 0;
                        for (int i = 0; i < rendersTotal; i++)
                        {
                            Renderer r = rends[i];
                            if (r == null) continue;
                            if (r.enabled) rendersOn++;
                            // isVisible is true when any camera renders the renderer, so a single
                            // visible renderer marks the prop on screen.
                            if (r.isVisible) onScreen = true;
                        }
                    }
                }
                catch { }

                string roomInfo = "room=?";
                try
                {
                    var room = inter.node != null ? inter.node.room : null;
                    // This compares the node's room with the player's current room by reference.
                    bool isCur = room != null && Player.Instance != null && room == Player.Instance.currentRoom;
                    roomInfo = "room[" + (room != null ? room.name : "null") + " isCur=" + isCur + "]";
                }
                catch { }

                string anc = "anc:";
                try
                {
                    Transform t = root;
                    // Walks up to seven transforms, starting at the root itself, and records
                    // activeSelf rather than activeInHierarchy so the first inactive ancestor can
                    // be pinpointed.
                    for (int i = 0; t != null && i < 7; i++, t = t.parent)
                        anc += " " + t.name + "=" + t.gameObject.activeSelf;
                }
                catch { }

                Plugin.Logger.LogWarning("[PlacementPlus][WATCH " + tag + "] " + name
                    + " wPos=" + PlacementController.V(inter.wPos) + " "
                    + "rootPos=" + ((root != null) ? PlacementController.V(root.position) : "-")
                    + " distFromStored=" + distFromStored.ToString("0.###") + " "
                    + "active=" + rootActive + " rendersOn=" + rendersOn + "/" + rendersTotal
                    + " onScreen=" + onScreen + " frozen=" + frozen
                    + " ctrlEnabled=" + ctrlEnabled + " " + rbInfo + " " + collInfo + " " + roomInfo + " " + anc);
            }
            catch { }
        }

        /// <summary>
        /// Returns "-" for a null or top-level transform and "?" if reading it throws.
        /// </summary>
        private static string ParentName(Transform tr)
        {
            try { return (tr != null && tr.parent != null) ? tr.parent.name : "-"; }
            catch { return "?"; }
        }
        /// <summary>
        /// World position, formatted by PlacementController.V.
        /// </summary>
        private static string P(Transform tr)
        {
            try { return (tr != null) ? PlacementController.V(tr.position) : "-"; }
            catch { return "?"; }
        }
        /// <summary>
        /// World euler angles in degrees, formatted like P.
        /// </summary>
        private static string E(Transform tr)
        {
            try { return (tr != null) ? PlacementController.V(tr.eulerAngles) : "-"; }
            catch { return "?"; }
        }
    }
}
