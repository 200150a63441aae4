/*
 * Declares the mod's settings as static BepInEx config entries and binds each one to a section and
 * key of the config file handed to Init, with a default value and a description. Every field stays
 * null until Init runs, so Init has to be called before any entry is read. Sections group a
 * diagnostic probe under Debug, held-item placement under Items, decor-shop and furniture-preview
 * options under Fixtures, plus CeilingFix, Security, PutBack, and a Keys section holding every
 * placement keybinding.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace PlacementPlus;

/// <summary>All BepInEx config entries grouped the way the config file is laid out.</summary>
internal static class PlacementConfig
{
    /// <summary>
    /// Debug entries: Enabled gates the read-only probe, ProbeKey triggers a dump, and WriteFile
    /// adds a text copy of each dump next to the log.
    /// </summary>
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<KeyCode> ProbeKey;
    internal static ConfigEntry<bool> WriteFile;

    /// <summary>
    /// Item-placement entries; the Fixtures MoveAway switch is also stored here because it uses the
    /// same move keys as item placement.
    /// </summary>
    internal static ConfigEntry<bool> PrecisionPlacement;
    /// <summary>
    /// Distance in metres, read as a float, so a config value of 10 allows pushing an object up to
    /// ten metres away.
    /// </summary>
    internal static ConfigEntry<float> MaxDistance;
    internal static ConfigEntry<bool> AllowPitchRoll;
    internal static ConfigEntry<bool> ShowOverlay;
    internal static ConfigEntry<bool> SurfaceClearance;
    internal static ConfigEntry<bool> FixtureMoveAway;

    /// <summary>
    /// Decor-shop entries for surfacing hidden fixtures, their flat price, and which ones to filter
    /// or add.
    /// </summary>
    internal static ConfigEntry<bool> SurfaceHidden;
    internal static ConfigEntry<string> Allowlist;
    internal static ConfigEntry<int> Price;
    internal static ConfigEntry<bool> HideUnplaceable;
    internal static ConfigEntry<bool> IncludeSecurity;

    internal static ConfigEntry<bool> CeilingFixItems;

    internal static ConfigEntry<bool> ApartmentShutters;

    /// <summary>
    /// Default for Allowlist, held as one comma-separated string of FurniturePreset names with no
    /// spaces; it only applies when the config file has no saved value for that key.
    /// </summary>
    internal const string DefaultAllowlist =
        "VintageWallLampBallroom,FlowerBed,FlowerBedCorner,FlowerBedOld,BushBuddleia,BushMossy,Tree,TreeTall,BasketballHoop,PublicCorkboard,MagazineStand,Newsstand,HotelDeskLong,MoldedWaitingSeats,SyncBed,UnderDeskDrawers,LockersX6,HotelKeyRack,WashingMachines,Loudspeaker,TelevisionBillboard,SecurityCamera,SentryGun,ScoutLaser,CCTVTower,TelephoneBooth,AmusementRide,SupermarketFridge,SupermarketFreezer,SupermarketFreezerCorner,SupermarketShelving1,SupermarketShelving2,SupermarketEndShelf,SupermarketEmptyShelfLarge,SupermarketEmptyShelfSmall,SupermarketCounterLeft,SupermarketCounterRight,SupermarketScales,SupermarketSignSynthBeef,SupermarketSignStarch,ShopCounter,FruitStand,FruitStandApples,FruitStandBananas,FruitStandCabbages,NoodleStand,SynthFishStand,BasketStack,OpenSign,24HrSign,HotelWelcomeSign,FlowerBedOldCorner,HospitalBed,WalkInClosetItems,ClosetSlatDoors,TallJunkShelfDouble,IndustrialMachineShort,IndustrialMachineLong,IndustrialMachineLarge,IndustrialMachineCylinder,Loom,CableSpool,PowerBox,BreakerBox,RouterBox,NewspaperBox,ElGenSyncMachine,BurningBarrel,DinerWindowShelf,SecurityDoorDouble,SecurityDoorTriple,TelephoneBox,BathroomScales,TrousersOnFloor,ShirtOnFloor,DressOnFloor,ClothesPile,Graffiti,WallGrimeTop,WallGrimeBottom,LitterDecal,StaticCeilingRotLong,StaticCeilingRotShort,StaticCeilingRotCorner,Bollard,Hydrant,MooringPost";

    internal static ConfigEntry<bool> PutBackRestorePose;

    /// <summary>
    /// Keybindings for precision placement, all stored as Unity KeyCode values so they can be
    /// rebound in the config file.
    /// </summary>
    internal static ConfigEntry<KeyCode> EnterKey;
    internal static ConfigEntry<KeyCode> NudgeForward;
    internal static ConfigEntry<KeyCode> NudgeBack;
    internal static ConfigEntry<KeyCode> NudgeLeft;
    internal static ConfigEntry<KeyCode> NudgeRight;
    internal static ConfigEntry<KeyCode> NudgeUp;
    internal static ConfigEntry<KeyCode> NudgeDown;
    internal static ConfigEntry<KeyCode> RotateCCW;
    internal static ConfigEntry<KeyCode> RotateCW;
    internal static ConfigEntry<KeyCode> CycleAxis;
    internal static ConfigEntry<KeyCode> Confirm;
    internal static ConfigEntry<KeyCode> Reset;
    /// <summary>
    /// Coarse and fine modifiers are held alongside the move and rotate keys to scale step size
    /// rather than acting on their own.
    /// </summary>
    internal static ConfigEntry<KeyCode> CoarseMod;
    internal static ConfigEntry<KeyCode> FineMod;
    internal static ConfigEntry<KeyCode> CopyRot;
    internal static ConfigEntry<KeyCode> PasteRot;

    /// <summary>
    /// Each Bind call registers the key under its section and returns the entry; if the file
    /// already holds a value for that section and key, that value is loaded instead of the default
    /// shown here.
    /// </summary>
    internal static void Init(ConfigFile cfg)
    {
        // The probe defaults to off, unlike the gameplay features below, which all default to on.
        Enabled = cfg.Bind("Debug", "Enabled", false,
            "Enable the DecorProbe diagnostic (a dev tool that only reads and logs). Independent of the gameplay features.");
        // F9 is the default, and the Allowlist description points users to this same key for
        // listing every fixture name.
        ProbeKey = cfg.Bind("Debug", "ProbeKey", KeyCode.F9,
            "Key to dump the decor census + item placement modes + ceiling measurements to the log (and a text file).");
        WriteFile = cfg.Bind("Debug", "WriteFile", true,
            "Also write each probe dump to BepInEx/PlacementPlus/decor_census_*.txt.");

        // Master switch for the V-key mode; the Keys section below only covers actions taken while
        // this mode is active.
        PrecisionPlacement = cfg.Bind("Items", "PrecisionPlacement", true,
            "Master switch for precision item placement (the enter-key mode that pins a held/carried object so you can move + rotate it freely, then place it).");
        MaxDistance = cfg.Bind("Items", "MaxDistance", 10f,
            "Maximum distance (metres) you can push a pinned object away from yourself.");
        AllowPitchRoll = cfg.Bind("Items", "AllowPitchRoll", true,
            "Allow tilting items on all three axes (pitch/roll as well as yaw). Turn off for yaw-only.");
        ShowOverlay = cfg.Bind("Items", "ShowOverlay", true,
            "Show a small on-screen control hint while in placement mode.");
        SurfaceClearance = cfg.Bind("Items", "SurfaceClearance", true,
            "When placing an item, nudge it out of any wall/floor/ceiling its mesh is sunk into, so long or asymmetric items (silencers, barrels, scopes) can't clip behind a panel and become unpickable. Only pushes along the buried surface; never moves an item sitting clear of a wall, and never treats furniture (racks/shelves/doors) as an obstacle.");
        // Section Fixtures, key MoveAway, although the field is named FixtureMoveAway; the file
        // key is what users edit.
        FixtureMoveAway = cfg.Bind("Fixtures", "MoveAway", true,
            "While placing furniture from the decor menu, use the same move keys (arrows) to push the preview further away or pull it closer/sideways, instead of it being stuck ~1m in front of you. Wall pieces keep their vanilla aim-at-wall behaviour. Height stays game-controlled.");

        // The description calls this session-only, so switching it off and restarting reverts the
        // shop.
        SurfaceHidden = cfg.Bind("Fixtures", "SurfaceHidden", true,
            "Add a curated set of normally-hidden fixtures to the decor shop (see Allowlist). Session-only: turning this off and restarting fully reverts.");
        // Users can replace the whole list in the file; the DefaultAllowlist constant only seeds a
        // missing key.
        Allowlist = cfg.Bind("Fixtures", "Allowlist", DefaultAllowlist,
            "Comma-separated FurniturePreset names to surface in the decor shop. Edit freely; run the DecorProbe (F9) to see every available name.");
        // An int with a default of 50, applied as one flat price to every surfaced fixture
        // regardless of its name.
        Price = cfg.Bind("Fixtures", "Price", 50,
            "Flat price applied to every surfaced fixture (you pay for decor in-game).");
        // Filters out mainly ceiling-mounted pieces, which the description says ducts block in
        // almost every apartment tile.
        HideUnplaceable = cfg.Bind("Fixtures", "HideUnplaceable", true,
            "Hide fixtures the apartment decor editor cannot actually place. Ceiling-mounted pieces are blocked by air ducts in almost every apartment tile, so they never place. Turn off to offer them anyway (they place only in rare duct-free spots).");
        // Separate from Allowlist, and per its description it bypasses the HideUnplaceable filter
        // for the security pieces it adds.
        IncludeSecurity = cfg.Bind("Fixtures", "IncludeSecurity", true,
            "Add security fixtures to the decor shop with proper names: security cameras, sentry guns, laser tripwires (ScoutLaser), and alarm switches and sirens. This is separate from the Allowlist and ignores the HideUnplaceable filter for these pieces. The alarm switch (wall) and siren (floor) place like any other fixture; the camera, sentry gun and laser are ceiling-mounted, so the decor editor can only place them on a clear (duct-free) ceiling.");

        // Section CeilingFix, key Items; the description limits it to player-placed lights and
        // leaves vanilla room lights alone.
        CeilingFixItems = cfg.Bind("CeilingFix", "Items", true,
            "Fix player-placed ceiling lights that hang ~1m below the ceiling (the vanilla item-ceiling placement bug). Snaps the fixture's top to the ceiling. Does not touch vanilla room lights.");

        // The description limits this to fixtures the player places in their own apartment, kept
        // apart from the floor's security system.
        ApartmentShutters = cfg.Bind("Security", "ApartmentShutters", true,
            "Make a breaker box + security doors you place in your OWN apartment work as a self-contained privacy shutter: flipping the breaker's doors switch closes/opens only that apartment's doors, with no whole-floor lockdown. Fully isolated from the floor's security system and never affects vanilla alarms. Only affects fixtures you place yourself.");

        // Covers the rotation that native put-back drops, and re-freezes items that were placed on
        // display.
        PutBackRestorePose = cfg.Bind("PutBack", "RestorePose", true,
            "When you drop an item near where it was, the game's native put-back returns its position but loses its rotation. This restores the exact placed rotation (and re-freezes display-placed items).");

        // Defaults to V; the description says the same key also cancels placement.
        EnterKey = cfg.Bind("Keys", "EnterPlacement", KeyCode.V,
            "Enter precision placement for the held/carried item (press again to cancel).");
        NudgeForward = cfg.Bind("Keys", "NudgeForward", KeyCode.UpArrow,
            "Move the pinned object away from you.");
        NudgeBack = cfg.Bind("Keys", "NudgeBack", KeyCode.DownArrow,
            "Move the pinned object toward you.");
        NudgeLeft = cfg.Bind("Keys", "NudgeLeft", KeyCode.LeftArrow,
            "Move the pinned object left.");
        NudgeRight = cfg.Bind("Keys", "NudgeRight", KeyCode.RightArrow,
            "Move the pinned object right.");
        // PageUp raises and PageDown lowers; the description mentions Home only as a possible
        // rebind.
        NudgeUp = cfg.Bind("Keys", "NudgeUp", KeyCode.PageUp,
            "Raise the pinned object (Home also works if you rebind).");
        NudgeDown = cfg.Bind("Keys", "NudgeDown", KeyCode.PageDown,
            "Lower the pinned object.");
        // Comma and Period rotate about whichever axis CycleAxis has selected, cycling yaw, pitch,
        // then roll.
        RotateCCW = cfg.Bind("Keys", "RotateCCW", KeyCode.Comma,
            "Rotate the active axis counter-clockwise.");
        RotateCW = cfg.Bind("Keys", "RotateCW", KeyCode.Period,
            "Rotate the active axis clockwise.");
        CycleAxis = cfg.Bind("Keys", "CycleAxis", KeyCode.T,
            "Cycle the rotation axis (yaw -> pitch -> roll).");
        Confirm = cfg.Bind("Keys", "Confirm", KeyCode.Return,
            "Place the object statically at the previewed pose.");
        // Per its description, Reset zeroes pitch and roll and rounds yaw to the nearest 45
        // degrees, so a yaw of 100 becomes 90.
        Reset = cfg.Bind("Keys", "Reset", KeyCode.Backspace,
            "Reset tilt (pitch/roll to 0, yaw to the nearest 45 degrees).");
        // Left Shift for coarse steps; FineMod uses Left Alt rather than Ctrl to keep clear of the
        // crouch and sprint keys.
        CoarseMod = cfg.Bind("Keys", "CoarseModifier", KeyCode.LeftShift,
            "Hold for larger move/rotate steps.");
        FineMod = cfg.Bind("Keys", "FineModifier", KeyCode.LeftAlt,
            "Hold for finer move/rotate steps (Alt, not Ctrl, to avoid the crouch/sprint keys).");
        // While placing, copy the item's exact current rotation (e.g. to line several beds up the same way) and
        // apply it to another. O = copy Orientation; deliberately not C, which is the game's crouch key.
        CopyRot = cfg.Bind("Keys", "CopyRotation", KeyCode.O,
            "While placing, store the current rotation/orientation (not position) so you can apply it to other items. (O = copy Orientation; C is the game's crouch key.)");
        // P applies the rotation stored with CopyRotation to the current item, leaving its
        // position alone.
        PasteRot = cfg.Bind("Keys", "PasteRotation", KeyCode.P,
            "While placing, apply the stored rotation/orientation to the current item, for lining several items up the same way.");
    }
}
