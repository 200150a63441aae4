using System;
using HarmonyLib;

namespace PlacementPlus;

// Player-placed window coverings driven by player-placed breakers in the player's home and in
// every owned apartment.
internal static class ApartmentShutters
{
	/// <summary>
	/// Above zero while one of our breakers is being switched; the floor alarm lockdown is skipped
	/// meanwhile.
	/// </summary>
	internal static int SuppressLockdown;

	/// <summary>
	/// A missing config entry counts as enabled, so shutters run until explicitly switched off.
	/// </summary>
	internal static bool Enabled => PlacementConfig.ApartmentShutters?.Value ??
	                               true; // master toggle

	// A door is ours when it is a Window special-case interactable on user-placed furniture.
	internal static bool IsOurDoor(Interactable inter)
	{
		// Interop member reads can throw on stale native objects; any failure reads as "not ours".
		try
		{
			if (inter == null || inter.preset == null)
				return false;
			if (inter.preset.specialCaseFlag != InteractablePreset.SpecialCase.Window) return false;
			// Only user-placed furniture qualifies, so built-in windows of the building are never
			// driven.
			FurnitureLocation parent = inter.furnitureParent;
			return parent != null && parent.userPlaced;
		}
		catch
		{
			return false;
		}
	}

	// A breaker is ours when it is any breaker-kind interactable on user-placed furniture.
	internal static bool IsOurBreaker(Interactable inter)
	{
		try
		{
			if (inter == null || inter.preset == null)
				return false;
			InteractablePreset.SpecialCase flag = inter.preset.specialCaseFlag;
			// All three breaker kinds count, but ProcessAddress only scans the Breaker bucket, so
			// the other two are reached only if the game files them there.
			if (flag != InteractablePreset.SpecialCase.Breaker &&
			    flag != InteractablePreset.SpecialCase.PowerBreaker &&
			    flag != InteractablePreset.SpecialCase.PowerBreakerSlave)
				return false;
			FurnitureLocation parent = inter.furnitureParent;
			return parent != null && parent.userPlaced;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns null when the interactable has no node or location, and callers treat that as
	/// nothing to drive.
	/// </summary>
	internal static NewAddress AddressOf(Interactable inter)
	{
		try
		{
			return inter != null && inter.node != null && inter.node.gameLocation != null
				? inter.node.gameLocation.thisAsAddress
				: null;
		}
		catch
		{
			return null;
		}
	}

	// Drive every door of the breaker's address to sw0.
	internal static void DriveDoors(Interactable breaker, bool sw0)
	{
		try
		{
			NewAddress addr = AddressOf(breaker);
			if (addr == null || addr.rooms == null)
				return;
			// Stays silent until the game has started, so loading a save drives doors without
			// sound.
			bool silent = true;
			try { silent = SessionData.Instance == null || !SessionData.Instance.startedGame; } catch { }

			var rooms = addr.rooms;
			for (int r = 0; r < rooms.Count; r++)
			{
				NewRoom room = rooms[r];
				if (room == null || room.specialCaseInteractables == null ||
				    !room.specialCaseInteractables.ContainsKey(InteractablePreset.SpecialCase.Window))
					continue;
				var list = room.specialCaseInteractables[InteractablePreset.SpecialCase.Window];
				if (list == null) continue;
				for (int i = 0; i < list.Count; i++)
				{
					Interactable door = list[i];
					// Rooms can also hold built-in windows; they are skipped so only player-placed
					// coverings follow the breaker.
					if (door == null || !IsOurDoor(door)) continue;
					try
					{
						// Skips doors already in the target state to avoid redundant switch calls
						// and sounds.
						if (door.sw0 != sw0)
							door.SetSwitchState(sw0, null, silent, false, false);
					}
					catch
					{
					}
				}
			}
		}
		catch
		{
		}
	}

	// Visit each of our breakers in the player's home and in each owned apartment.
	internal static void ForEachHomeDoorsBreaker(Action<Interactable> act)
	{
		try
		{
			Player p = Player.Instance;
			if (p == null) return;

			// The home is visited first and then each owned apartment; an address both owned and
			// home is visited twice, which is harmless because DriveDoors skips doors already in
			// state.
			ProcessAddress(p.home, act);
			var owned = p.apartmentsOwned;
			if (owned != null)
				for (int a = 0; a < owned.Count; a++)
					ProcessAddress(owned[a], act);
		}
		catch
		{
		}
	}

	static void ProcessAddress(NewAddress addr, Action<Interactable> act)
	{
		try
		{
			if (addr == null || addr.rooms == null) return;
			var rooms = addr.rooms;
			for (int r = 0; r < rooms.Count; r++)
			{
				NewRoom room = rooms[r];
				if (room == null || room.specialCaseInteractables == null ||
				    !room.specialCaseInteractables.ContainsKey(InteractablePreset.SpecialCase.Breaker))
					continue;
				var list = room.specialCaseInteractables[InteractablePreset.SpecialCase.Breaker];
				if (list == null) continue;
				for (int i = 0; i < list.Count; i++)
				{
					Interactable b = list[i];
					if (b == null || !IsOurBreaker(b)) continue;
					try
					{
						// One failing callback must not stop the rest of the breakers from being
						// visited.
						act(b);
					}
					catch
					{
					}
				}
			}
		}
		catch
		{
		}
	}

	// Full resync of our breakers: re-drive every door to its breaker's current state.
	internal static void ResyncAll()
	{
		// OpenSealedHomes has no such check, so it still unseals homes with the feature off.
		if (!Enabled) return;
		ForEachHomeDoorsBreaker(b =>
		{
			try { DriveDoors(b, b.sw0); } catch { }
		});
	}

	// Switch every off breaker on and open its doors.
	internal static void OpenSealedHomes()
	{
		ForEachHomeDoorsBreaker(b =>
		{
			try
			{
				if (!b.sw0)
				{
					// The breaker is switched silently before its doors are driven, so both end up
					// on/open.
					b.SetSwitchState(true, null, true, false, false);
					DriveDoors(b, true);
				}
			}
			catch
			{
			}
		});
	}
}
