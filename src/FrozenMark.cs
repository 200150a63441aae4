/*
 * Records a frozen pose as a tagged entry in an Interactable's pv list, then reads it back or
 * removes it. SetFrozen clears any earlier tagged entries before appending a new one, so a
 * successful call leaves exactly one. That entry's string holds six comma-separated floats:
 * position first, then euler angles. TryGetPose parses the first tagged entry it finds, while
 * IsFrozen only checks whether one exists. Failures are swallowed and give false or leave the list
 * unchanged.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace PlacementPlus
{
    // Marks an Interactable as frozen by storing its pose as an extra entry in Interactable.pv,
    // so the mark travels with the object's passed variables.
    internal static class FrozenMark
    {
        /// <summary>
        /// Entries are matched by comparing their varType, cast to int, with this value; entries of
        /// any other type are left alone.
        /// </summary>
        private const int FrozenVarInt = 7777;

        internal static bool IsFrozen(Interactable inter)
        {
            try
            {
                var pv = inter != null ? inter.pv : null;
                if (pv == null) return false;
                // Only presence is tested, so an entry with a malformed string still counts as
                // frozen even though TryGetPose would return false for it.
                for (int i = 0; i < pv.Count; i++)
                    if (pv[i] != null && (int)pv[i].varType == FrozenVarInt) return true;
            }
            catch { }
            return false;
        }

        internal static void SetFrozen(Interactable inter, Vector3 pos, Vector3 euler)
        {
            try
            {
                if (inter == null || inter.pv == null) return;
                ClearFrozen(inter);
                // Invariant culture keeps '.' as the decimal mark, so the comma stays the only
                // separator: pos (1.5,0,-2) and euler (0,90,0) give "1.5,0,-2,0,90,0".
                string s = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                    pos.x, pos.y, pos.z, euler.x, euler.y, euler.z);
                // The float slot is set to 0; only the string is read back.
                inter.pv.Add(new Interactable.Passed((Interactable.PassedVarType)FrozenVarInt, 0f, s));
            }
            catch { }
        }

        internal static void ClearFrozen(Interactable inter)
        {
            try
            {
                var pv = inter != null ? inter.pv : null;
                if (pv == null) return;
                // Iterating backwards means RemoveAt never shifts an index that has not yet been
                // checked.
                for (int i = pv.Count - 1; i >= 0; i--)
                    if (pv[i] != null && (int)pv[i].varType == FrozenVarInt) pv.RemoveAt(i);
            }
            catch { }
        }

        internal static bool TryGetPose(Interactable inter, out Vector3 pos, out Vector3 euler)
        {
            // The outputs are zeroed first, so every false return hands back zero vectors.
            pos = Vector3.zero;
            euler = Vector3.zero;
            try
            {
                var pv = inter != null ? inter.pv : null;
                if (pv == null) return false;
                for (int i = 0; i < pv.Count; i++)
                {
                    var p = pv[i];
                    if (p == null || (int)p.varType != FrozenVarInt) continue;
                    string s = p.str;
                    // Only the first tagged entry is used; if it is empty or short, the method
                    // returns false without looking at later tagged entries.
                    if (string.IsNullOrEmpty(s)) return false;
                    var parts = s.Split(',');
                    if (parts.Length < 6) return false;
                    // Parts beyond the sixth are ignored.
                    pos = new Vector3(F(parts[0]), F(parts[1]), F(parts[2]));
                    euler = new Vector3(F(parts[3]), F(parts[4]), F(parts[5]));
                    return true;
                }
            }
            catch { }
            return false;
        }

        private static float F(string s)
        {
            // A component that cannot be parsed becomes 0 instead of failing the whole pose, so
            // "1.5,x,0,0,0,0" yields y = 0.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        }
    }
}
