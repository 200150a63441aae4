/*
 * Harmony postfix on Toolbox.LoadAll that splits the comma-separated Allowlist config into a set
 * of names, then walks Toolbox.allFurniture once. A preset qualifies if its name is allowlisted
 * or, with IncludeSecurity on, listed in SecurityFixtures.Names. It also needs a prefab and at
 * least one class. With HideUnplaceable on, a non-security preset that DecorPlaceable rejects is
 * collected for the log instead of being surfaced. Each surfaced preset gets a label built by
 * Prettify and stored through RegisterName. The pass ends with a summary warning and, if any were
 * skipped, a second one naming them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;

namespace PlacementPlus.Patches
{
    // After the vanilla Toolbox has indexed every FurniturePreset, widen the
    // decor catalogue with the configured allowlist of fixtures: flip
    // purchasable on, set the price, and register display names.
    [HarmonyPatch(typeof(Toolbox), "LoadAll")]
    internal static class FurnitureMenuPatch
    {
        static void Postfix(Toolbox __instance)
        {
            try
            {
                if (!(PlacementConfig.SurfaceHidden?.Value ?? true)) return;
                string raw = PlacementConfig.Allowlist?.Value;
                if (string.IsNullOrEmpty(raw)) return;

                // Case-insensitive, so "desk" in the config matches a preset named "Desk", and
                // repeated entries collapse into one.
                var allow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string s in raw.Split(','))
                {
                    string trimmed = s.Trim();
                    if (trimmed.Length > 0) allow.Add(trimmed);
                }
                // Reached when the value holds only commas and spaces, e.g. " , ," splits into
                // blanks that are all dropped.
                if (allow.Count == 0) return;

                // Missing config entries fall back to a price of 50 and to hiding on.
                int price = PlacementConfig.Price?.Value ?? 50;
                bool hideUnplaceable = PlacementConfig.HideUnplaceable?.Value ?? true;

                var list = __instance.allFurniture;
                if (list == null) return;

                // Security fixtures join the allowlist only when IncludeSecurity is on.
                var secSet = (PlacementConfig.IncludeSecurity?.Value ?? true)
                    ? SecurityFixtures.Names
                    : new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                int surfaced = 0;
                var skipped = new List<string>();
                var e = list.GetEnumerator();
                while (e.MoveNext())
                {
                    FurniturePreset f = e.Current;
                    if (f == null) continue;
                    // A throw on one preset skips just that preset, uncounted, and the loop goes
                    // on.
                    try
                    {
                        // With IncludeSecurity off, secSet is an empty set, so sec is always false
                        // and only the allowlist counts.
                        bool sec = secSet.Contains(f.name);
                        if (!allow.Contains(f.name) && !sec) continue;
                        if (f.prefab == null) continue;
                        if (f.classes == null || f.classes.Count == 0) continue;
                        // Hide presets the decor ghost cannot aim (ceiling-mounted
                        // fixtures). Security fixtures always show.
                        if (hideUnplaceable && !sec && !DecorPlaceable(f))
                        {
                            skipped.Add(f.name);
                            continue;
                        }
                        f.purchasable = true;
                        f.cost = price;
                        RegisterName(f.name);
                        surfaced++;
                    }
                    catch { }
                }
                // The security suffix reflects only whether secSet is non-empty, not whether any
                // security fixture was actually surfaced.
                Plugin.Logger.LogWarning($"[PlacementPlus] surfaced {surfaced} fixtures into the decor shop" +
                                       (secSet.Count > 0 ? " (including security fixtures)." : "."));
                if (skipped.Count > 0)
                    Plugin.Logger.LogWarning($"[PlacementPlus] skipped {skipped.Count} un-placeable (ceiling-mounted) fixtures: " +
                                           string.Join(", ", skipped));
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning($"[PlacementPlus] surface-hidden failed: {e.Message}");
            }
        }

        // False for ceiling pieces and anything that requires a ceiling; these
        // cannot be aimed from the ground.
        private static bool DecorPlaceable(FurniturePreset f)
        {
            try
            {
                // Only the first class decides; the caller has already ensured classes holds at
                // least one entry.
                FurnitureClass cls = f.classes[0];
                if (cls == null) return false;
                if (cls.ceilingPiece || cls.requiresCeiling) return false;
                return true;
            }
            catch { return true; }
        }

        private static void RegisterName(string assetName)
        {
            try
            {
                var st = Strings.stringTable;
                if (st == null || !st.ContainsKey("evidence.names")) return;
                var d = st["evidence.names"];
                if (d == null) return;
                // Keyed by the lower-case asset name; an existing entry is overwritten.
                string pretty = Prettify(assetName);
                // The same prettified text fills both the display and the alternate string.
                var ds = new Strings.DisplayString();
                ds.displayStr = pretty;
                ds.alternateStr = pretty;
                d[assetName.ToLowerInvariant()] = ds;
            }
            catch { }
        }

        /// <summary>
        /// Inserts a space before each capital that follows a non-capital, so "CeilingFanLamp"
        /// becomes "Ceiling Fan Lamp" while "TVStand" stays unchanged; null or empty input comes
        /// back as is.
        /// </summary>
        private static string Prettify(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
