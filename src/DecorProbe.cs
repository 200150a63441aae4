/*
 * On each press of the probe key, gathers diagnostic text about furniture and item presets, the
 * player's current room, the surface under the camera crosshair, and breaker and window fixtures,
 * then logs it and may also save it to a file. DumpAll runs five section writers in a fixed order,
 * and all of them share one StringBuilder and one echo list. Table rows go only into the builder,
 * while anything written through Line goes to both, so the log gets summaries and per-object lines
 * and the file gets everything. Each section is wrapped on its own, so a section that throws adds
 * a failure marker and the later sections still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// Probe key: dumps a grep-able census of every FurniturePreset (with the purchasable /
// disableFromDecorMenu state that decides whether it shows up in the shop + decor menu), every
// InteractablePreset with a non-default apartmentPlacementMode, ceiling measurements for the
// current room, a crosshair surface probe and the breaker/door integrated fixtures.

namespace PlacementPlus;

public class DecorProbe : MonoBehaviour
{
	public DecorProbe(IntPtr ptr) : base(ptr)
	{
	}

	/// <summary>
	/// Runs every frame. A missing Enabled entry counts as off, and GetKeyDown is true only on the
	/// frame the key goes down, so holding the key gives one dump. Exceptions are swallowed so a
	/// failed dump never escapes the frame loop.
	/// </summary>
	void Update()
	{
		try
		{
			if (!(PlacementConfig.Enabled?.Value ?? false)) return;
			// Stand down while a computer screen is in use.
			var pl = Player.Instance;
			if (pl != null && pl.computerInteractable != null) return;
			if (Input.GetKeyDown(PlacementConfig.ProbeKey.Value))
				DumpAll();
		}
		catch
		{
		}
	}

	void DumpAll()
	{
		// The large starting capacity suits the full furniture table, which can run to many rows.
		var sb = new StringBuilder(32768);
		var echo = new List<string>();
		sb.Append("===== PlacementPlus DecorProbe @ ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
			.Append(" =====\n");

		try { DumpFurnitureCensus(sb, echo); } catch (Exception e) { Line(sb, echo, "[FURNITURE CENSUS FAILED: " + e.Message + "]"); }
		try { DumpItemPlacementCensus(sb, echo); } catch (Exception e) { Line(sb, echo, "[ITEM PLACEMENT CENSUS FAILED: " + e.Message + "]"); }
		try { DumpCeilingMeasurements(sb, echo); } catch (Exception e) { Line(sb, echo, "[CEILING MEASUREMENT FAILED: " + e.Message + "]"); }
		try { DumpSurfaceProbe(sb, echo); } catch (Exception e) { Line(sb, echo, "[SURFACE PROBE FAILED: " + e.Message + "]"); }
		try { DumpSecurityFixtures(sb, echo); } catch (Exception e) { Line(sb, echo, "[SECURITY FIXTURE PROBE FAILED: " + e.Message + "]"); }

		sb.Append("===== end DecorProbe =====");
		string full = sb.ToString();
		// A missing WriteFile entry counts as on. The variable stays null when writing is off or
		// WriteToFile failed, and then the path message is skipped.
		string where = (PlacementConfig.WriteFile?.Value ?? true) ? WriteToFile(full) : null;

		Plugin.Logger.LogMessage("[PlacementPlus] DecorProbe dump:");
		// The echo list is printed only after every section has finished, so the log holds the
		// Line output in section order but none of the raw table rows.
		foreach (string e in echo)
			Plugin.Logger.LogMessage("  " + e);
		if (where != null)
			Plugin.Logger.LogMessage("[PlacementPlus] full census written to: " + where);
	}

	void DumpFurnitureCensus(StringBuilder sb, List<string> echo)
	{
		var toolbox = Toolbox.Instance;
		var all = toolbox != null ? toolbox.allFurniture : null;
		sb.Append("\n--- FURNITURE CENSUS ---\n");
		if (all == null)
		{
			Line(sb, echo, "allFurniture is null (not loaded yet?)");
			return;
		}

		// total is taken from the raw list, so it also counts null entries that the loop skips.
		int total = all.Count, visible = 0, hiddenShop = 0, hiddenMenu = 0, noPrefab = 0;
		sb.Append("status | name | decorClass | purchasable | disableFromMenu | hasPrefab | cost | class0\n");
		foreach (FurniturePreset f in all)
		{
			if (f == null) continue;
			try
			{
				bool hasPrefab = f.prefab != null;
				string status;
				// The checks run in order, so each preset lands in at most one bucket. For
				// example, a preset with no prefab that also has disableFromDecorMenu set counts
				// only as UNPLACEABLE.
				if (!hasPrefab) { status = "UNPLACEABLE"; noPrefab++; }
				else if (f.disableFromDecorMenu) { status = "HIDDEN-MENU"; hiddenMenu++; }
				else if (!f.purchasable) { status = "HIDDEN-SHOP"; hiddenShop++; }
				else { status = "VISIBLE"; visible++; }

				string cls0 = "-";
				if (f.classes != null && f.classes.Count > 0 && f.classes[0] != null)
				{
					FurnitureClass c0 = f.classes[0];
					var flags = new StringBuilder();
					if (c0.ceilingPiece) flags.Append("CEIL ");
					if (c0.wallPiece) flags.Append("WALL ");
					if (c0.useWallSnappingInDecorMode) flags.Append("WSNAP ");
					// The flags builder is turned into a string by the concatenation. A ceiling
					// piece with wall snapping and size 2 by 1.5 gives "CEIL WSNAP 2x1.5".
					cls0 = flags + c0.objectSize.x.ToString("0.#") + "x" + c0.objectSize.y.ToString("0.#");
				}

				sb.Append(status).Append(" | ").Append(SafeName(f)).Append(" | ")
					.Append(f.decorClass.ToString())
					.Append(" | p=").Append(f.purchasable)
					.Append(" | dm=").Append(f.disableFromDecorMenu)
					.Append(" | prefab=").Append(hasPrefab)
					.Append(" | cost=").Append(f.cost)
					.Append(" | ").Append(cls0).Append('\n');
			}
			catch (Exception e)
			{
				sb.Append("[row error: ").Append(e.Message).Append("]\n");
			}
		}

		Line(sb, echo, $"furniture: {total} total | {visible} visible | {hiddenShop} hidden-shop | {hiddenMenu} hidden-menu | {noPrefab} unplaceable");
	}

	void DumpItemPlacementCensus(StringBuilder sb, List<string> echo)
	{
		// FindObjectsOfTypeAll returns every loaded instance of the type, including assets that
		// are not in the open scene.
		var presets = Resources.FindObjectsOfTypeAll<InteractablePreset>();
		sb.Append("\n--- ITEM PLACEMENT-MODE CENSUS ---\n");
		if (presets == null)
		{
			Line(sb, echo, "no InteractablePresets found");
			return;
		}

		int physics = 0, vertical = 0, ceiling = 0, inventory = 0;
		int total = presets.Length;
		var ceilingNames = new StringBuilder();

		// List only the non-default rows; full roster still summarized in the totals line.
		sb.Append("name | apartmentPlacementMode | isInventoryItem | allowInStorage | mustTouchFurniture (non-physics rows only)\n");
		for (int i = 0; i < presets.Length; i++)
		{
			InteractablePreset p = presets[i];
			if (p == null) continue;
			try
			{
				InteractablePreset.ApartmentPlacementMode apm = p.apartmentPlacementMode;
				bool inv = p.isInventoryItem;
				// Anything that is neither Ceiling nor Vertical goes into the physics tally, None
				// included.
				if (apm == InteractablePreset.ApartmentPlacementMode.Ceiling) ceiling++;
				else if (apm == InteractablePreset.ApartmentPlacementMode.Vertical) vertical++;
				else physics++;
				if (inv) inventory++;

				// A row is written for every mode other than None. A mode that is neither Ceiling
				// nor Vertical can therefore be listed here and still be counted under physics.
				if (apm != InteractablePreset.ApartmentPlacementMode.None)
				{
					int touchCount = p.mustTouchFurniture != null ? p.mustTouchFurniture.Count : 0;
					sb.Append(SafeName(p)).Append(" | ").Append(apm.ToString())
						.Append(" | inv=").Append(inv)
						.Append(" | storage=").Append(p.allowInApartmentStorage)
						.Append(" | mustTouch=").Append(touchCount)
						.Append('\n');
					if (apm == InteractablePreset.ApartmentPlacementMode.Ceiling)
					{
						if (ceilingNames.Length > 0) ceilingNames.Append(", ");
						ceilingNames.Append(SafeName(p));
					}
				}
			}
			catch
			{
			}
		}

		Line(sb, echo, $"items: {total} presets | physics={physics} vertical(wall)={vertical} ceiling={ceiling} | inventory={inventory}");
		Line(sb, echo, "ceiling-mode items (Path C targets): " + (ceilingNames.Length > 0 ? ceilingNames.ToString() : "(none)"));
	}

	void DumpCeilingMeasurements(StringBuilder sb, List<string> echo)
	{
		sb.Append("\n--- CEILING MEASUREMENTS (current room) ---\n");
		Player player = Player.Instance;
		NewRoom room = player != null ? player.currentRoom : null;
		if (room == null)
		{
			Line(sb, echo, "no current room (stand inside a room and press again)");
			return;
		}

		sb.Append("room: ").Append(SafeRoomName(room)).Append('\n');

		// --- Path A: light fixtures ---
		var lights = room.mainLights;
		int lightsSeen = 0;
		if (lights != null)
		{
			foreach (Interactable inter in lights)
			{
				if (inter == null) continue;
				try
				{
					// A positive gap means the light's position is below the computed ceiling.
					float trueCeiling = TrueCeilingY(inter.node);
					float lightY = inter.wPos.y;
					Line(sb, echo, $"mainLight '{InterName(inter)}': y={lightY:0.###} trueCeiling={trueCeiling:0.###} gap={trueCeiling - lightY:0.###}m (Path A)");
					lightsSeen++;
				}
				catch (Exception e)
				{
					sb.Append("  [light err: ").Append(e.Message).Append("]\n");
				}
			}
		}
		if (lightsSeen == 0)
			Line(sb, echo, "no main lights in this room");

		// --- Path B: ceiling-mounted FURNITURE (individualFurniture entries in a ceilingPiece class) ---
		var furniture = room.individualFurniture;
		int ceilSeen = 0;
		if (furniture != null)
		{
			foreach (FurnitureLocation fl in furniture)
			{
				if (fl == null) continue;
				try
				{
					// Only the first furniture class decides whether an entry counts as ceiling
					// furniture.
					if (fl.furnitureClasses == null || fl.furnitureClasses.Count == 0 || fl.furnitureClasses[0] == null || !fl.furnitureClasses[0].ceilingPiece)
						continue;
					GameObject go = fl.spawnedObject;
					if (go == null) continue;

					float trueCeiling = TrueCeilingY(fl.anchorNode);
					float objY = go.transform.position.y;
					// The top comes from the first active renderer's world bounds. When there is
					// none, the object's own y is used, and the gap then runs from the origin.
					float topY = TopY(go, objY);
					Line(sb, echo, $"ceilFurniture '{SafeName(fl.furnitureClasses[0])}': objY={objY:0.###} top={topY:0.###} trueCeiling={trueCeiling:0.###} gap(top->ceil)={trueCeiling - topY:0.###}m (Path B)");
					ceilSeen++;
				}
				catch (Exception e)
				{
					sb.Append("  [furn err: ").Append(e.Message).Append("]\n");
				}
			}
		}
		if (ceilSeen == 0)
			Line(sb, echo, "no ceiling furniture placed in this room");

		// --- Path C: the ceiling-mode item the player is currently CARRYING ---
		try
		{
			var ic = InteractionController.Instance;
			var carry = ic != null ? ic.carryingObject : null;
			Interactable carried = carry != null ? carry.interactable : null;
			InteractablePreset cp = carried != null ? carried.preset : null;
			bool isCarryingCeilingItem = cp != null && cp.apartmentPlacementMode == InteractablePreset.ApartmentPlacementMode.Ceiling;
			if (isCarryingCeilingItem)
			{
				// Measured against the player's own node.
				float trueCeiling = TrueCeilingY(player.currentNode);
				float ghostY = carry.transform.position.y;
				float topY = TopY(carry.gameObject, ghostY);
				Line(sb, echo, $"CARRIED ceiling item '{InterName(carried)}': objY={ghostY:0.###} top={topY:0.###} trueCeiling={trueCeiling:0.###} gap(top->ceil)={trueCeiling - topY:0.###}m (Path C, while placing)");
			}
			else
			{
				Line(sb, echo, "no ceiling-mode item carried — to measure Path C, hold a hanging light in placement mode and press again");
			}
		}
		catch (Exception e)
		{
			sb.Append("  [carried err: ").Append(e.Message).Append("]\n");
		}
	}

	void DumpSurfaceProbe(StringBuilder sb, List<string> echo)
	{
		sb.Append("\n--- SURFACE PROBE (crosshair) ---\n");
		Player player = Player.Instance;
		Transform cam = player != null && player.cam != null ? player.cam.transform : null;
		if (cam == null)
		{
			Line(sb, echo, "no camera");
			return;
		}

		Vector3 origin = cam.position;
		Vector3 fwd = cam.forward;
		// 1 << 29 selects only layer 29, 1 << 0 only layer 0, and ~0 sets every bit. The padded
		// labels keep the three result lines aligned.
		ProbeMask(sb, echo, "layer29(wall/shell)", origin, fwd, 1 << 29);
		ProbeMask(sb, echo, "layer0(furniture) ", origin, fwd, 1 << 0);
		ProbeMask(sb, echo, "any-layer         ", origin, fwd, ~0);

		// Measure the carried item's renderers.
		try
		{
			var ic = InteractionController.Instance;
			Interactable carried = ic != null && ic.carryingObject != null ? ic.carryingObject.interactable : null;
			// Not carrying — measure the held item in the selected slot instead.
			if (carried == null)
			{
				// If nothing is being carried, the item in the inventory slot selected on the bio
				// screen is measured instead.
				FirstPersonItemController.InventorySlot slot = BioScreenController.Instance != null ? BioScreenController.Instance.selectedSlot : null;
				carried = slot != null ? slot.GetInteractable() : null;
			}
			GameObject ghost = carried != null ? carried.spawnedObject : null;
			if (ghost == null)
			{
				Line(sb, echo, "no carried/held item to measure (hold the silenced pistol and press again)");
				return;
			}

			Line(sb, echo, "item renderers for '" + InterName(carried) + "':");
			var rends = ghost.GetComponentsInChildren<Renderer>(true);
			int capR = rends != null ? rends.Length : 0;
			// Renderers on inactive children are included, and at most the first 12 are listed.
			for (int i = 0; i < capR && i < 12; i++)
			{
				Renderer r = rends[i];
				if (r == null) continue;
				Bounds lb = r.localBounds;
				Line(sb, echo, $"  rend[{i}]={SafeName(r)} localCenter={Fmt(lb.center)} localExtents={Fmt(lb.extents)} worldCenter={Fmt(r.bounds.center)}");
			}
		}
		catch (Exception e)
		{
			Line(sb, echo, "[item measure err: " + e.Message + "]");
		}
	}

	static void ProbeMask(StringBuilder sb, List<string> echo, string label, Vector3 o, Vector3 d, int mask)
	{
		try
		{
			// Casts up to 10 units along the camera's forward direction, ignores trigger colliders
			// and reports only the nearest hit.
			if (Physics.Raycast(o, d, out RaycastHit hit, 10f, mask, QueryTriggerInteraction.Ignore))
			{
				Collider col = hit.collider;
				GameObject go = col != null ? col.gameObject : null;
				// Without a hit object the layer is -1, and LayerToName is guarded so the line
				// still prints with "?".
				int layer = go != null ? go.layer : -1;
				string layerName = "?";
				try { layerName = LayerMask.LayerToName(layer); } catch { }
				Line(sb, echo, $"{label}: hit='{(col != null ? SafeName(col) : "?")}' layer={layer}({layerName}) tag={SafeTag(go)} dist={hit.distance:0.###} point={Fmt(hit.point)}");
			}
			else
			{
				Line(sb, echo, label + ": no hit");
			}
		}
		catch (Exception e)
		{
			Line(sb, echo, label + ": err " + e.Message);
		}
	}

	static string SafeTag(GameObject go)
	{
		try { return go != null ? go.tag : "-"; } catch { return "?"; }
	}

	static string Fmt(Vector3 v)
	{
		return $"({v.x:0.##},{v.y:0.##},{v.z:0.##})";
	}

	// Census of furniture carrying breaker / door integrated interactables, with their actions.
	void DumpSecurityFixtures(StringBuilder sb, List<string> echo)
	{
		sb.Append("\n--- SECURITY FIXTURE PRESETS (breaker/door integrated interactables) ---\n");
		if (Toolbox.Instance == null || Toolbox.Instance.allFurniture == null)
		{
			Line(sb, echo, "allFurniture null");
			return;
		}

		int found = 0;
		foreach (var f in Toolbox.Instance.allFurniture)
		{
			if (f == null) continue;
			try
			{
				var list = f.integratedInteractables;
				if (list == null || list.Count == 0) continue;
				bool relevant = false;
				// Looks for the same four flags ApartmentShutters uses to recognise doors and
				// breakers, and stops at the first match.
				for (int i = 0; i < list.Count; i++)
				{
					var ip = list[i] != null ? list[i].preset : null;
					if (ip == null) continue;
					InteractablePreset.SpecialCase flag = ip.specialCaseFlag;
					if (flag == InteractablePreset.SpecialCase.Window ||
					    flag == InteractablePreset.SpecialCase.Breaker ||
					    flag == InteractablePreset.SpecialCase.PowerBreaker ||
					    flag == InteractablePreset.SpecialCase.PowerBreakerSlave)
					{
						relevant = true;
						break;
					}
				}

				if (!relevant) continue;
				found++;
				Line(sb, echo, "FURNITURE '" + SafeName(f) + "' (purchasable=" + f.purchasable + ")");

				// Once a furniture preset qualifies, every one of its integrated interactables is
				// listed, including those without a matching flag.
				for (int i = 0; i < list.Count; i++)
				{
					var ip = list[i] != null ? list[i].preset : null;
					if (ip == null) continue;
					string actions = "";
					try
					{
						var acts = ip.GetActions(0);
						if (acts != null)
						{
							// At most eight actions are listed, each as the action name followed
							// by the interaction name in brackets when that name is set, for
							// example "Open[Open]".
							for (int a = 0; a < acts.Count && a < 8; a++)
							{
								var act = acts[a];
								if (act == null) continue;
								if (actions.Length > 0) actions += ", ";
								actions += (act.action != null ? act.action.name : "?") + (string.IsNullOrEmpty(act.interactionName) ? "" : "[" + act.interactionName + "]");
							}
						}
					}
					catch (Exception e) { actions = "(actions err: " + e.Message + ")"; }
					// Shows the starting switch and lock states, the reset flag with its timer,
					// and the padlock preset, which is the fixture behaviour a placed breaker or
					// door starts with.
					Line(sb, echo, "   inter '" + SafeName(ip) + "' flag=" + ip.specialCaseFlag.ToString() + " startSwitch=" + ip.startingSwitchState.ToString() + " startLock=" + ip.startingLockState.ToString() + " reset=" + ip.resetSwitchStates.ToString() + "/" + ip.resetTimer.ToString("0.##") + " padlock=" + (ip.includeLock != null ? SafeName(ip.includeLock) : "none"));
					Line(sb, echo, "      actions: " + (actions.Length > 0 ? actions : "(none)"));
				}
			}
			catch (Exception err)
			{
				sb.Append("[fixture err: ").Append(err.Message).Append("]\n");
			}
		}

		Line(sb, echo, "security fixtures found: " + found);
	}

	static float TrueCeilingY(NewNode node)
	{
		// NaN carries through the subtraction, so a missing node shows up as a NaN gap instead of
		// an exception.
		if (node == null) return float.NaN;
		// Node y plus a tenth of the floor's default ceiling height, minus a tenth of the node's
		// floorHeight. For example, y 3, ceiling height 42 and floorHeight 2 give 3 + 4.2 - 0.2 =
		// 7.0. A node with no floor throws here, and the caller turns that into an error line.
		return node.position.y + (node.floor.defaultCeilingHeight * 0.1f) - (node.floorHeight * 0.1f);
	}

	static float TopY(GameObject go, float fallback)
	{
		try
		{
			// GetComponentInChildren skips inactive renderers and returns only the first one it
			// finds, so the top reflects that single renderer rather than the whole object.
			Renderer r = go.GetComponentInChildren<Renderer>();
			if (r != null) return r.bounds.max.y;
		}
		catch
		{
		}

		return fallback;
	}

	static string SafeName(UnityEngine.Object o)
	{
		try { return o != null ? o.name : "null"; }
		catch { return "?"; }
	}

	static string InterName(Interactable inter)
	{
		try { if (inter != null && inter.preset != null) return inter.preset.name; }
		catch { }

		return "item";
	}

	static string SafeRoomName(NewRoom room)
	{
		// Falls back from the room's own name to its preset's name and then to "room". Each lookup
		// is guarded on its own, so one failure does not skip the next fallback.
		try { return room.name; }
		catch
		{
		}

		try { return room.preset != null ? room.preset.name : "room"; }
		catch { return "room"; }
	}

	static void Line(StringBuilder sb, List<string> echo, string s)
	{
		// Every summary line goes both into the file text and into the list echoed to the log.
		sb.Append(s).Append('\n');
		echo.Add(s);
	}

	string WriteToFile(string text)
	{
		try
		{
			// CreateDirectory does nothing if the folder already exists.
			string dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "PlacementPlus");
			Directory.CreateDirectory(dir);
			// The name is stamped to the second. Two dumps in the same second write the same path,
			// and WriteAllText replaces the earlier file.
			string file = Path.Combine(dir, "decor_census_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
			File.WriteAllText(file, text);
			return file;
		}
		catch (Exception e)
		{
			// On failure a warning is logged and null is returned, so DumpAll leaves out the
			// file-path message.
			Plugin.Logger.LogWarning("[PlacementPlus] file write failed: " + e.Message);
			return null;
		}
	}
}
