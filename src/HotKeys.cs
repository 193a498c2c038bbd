/*
 * Keeps the game's key bindings: a fixed default key per HotKeyID, the live table hotkeyDict that
 * callers read and rebind, the ordered set of IDs that may be customised, and keys that may never
 * be bound. The static constructor builds all of these once, and Init then fills hotkeyDict while
 * keeping any bindings already in it. Init also repairs one clash among the build category keys.
 * TryChangeHotKey rebinds a single ID after rejecting banned or already used keys, then raises
 * onHotKeyChanged and the "hotKeysChanged" game event. OnHotkeysChanged announces a bulk change.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Compares HotKeyID values directly and hashes each one to its integer value, so distinct IDs get
/// distinct hashes. The comparer holds no state, so one shared instance serves both binding
/// dictionaries.
/// </summary>
public class HotKeyIDComparer : IEqualityComparer<HotKeyID>
{
    public static HotKeyIDComparer instance = new HotKeyIDComparer();

    public bool Equals (HotKeyID x, HotKeyID y)
    {
        return x == y;
    }

    public int GetHashCode (HotKeyID x)
    {
        return (int)x;
    }
}

public static class HotKeys
{
    /// <summary>
    /// Default key for every bound ID. It is filled once by the static constructor and is the
    /// source for resets, gap filling and IsCustomised.
    /// </summary>
    public static Dictionary<HotKeyID, KeyCode> defaultHotkeys;
    /// <summary>
    /// Live bindings. This is empty until Init runs or a caller fills it, and every lookup below
    /// uses the indexer, which throws for an absent ID.
    /// </summary>
    public static Dictionary<HotKeyID, KeyCode> hotkeyDict;

    /// <summary>
    /// IDs that may be rebound, in a fixed order. HotKeyID._SEP appears eight times between groups
    /// of related IDs, so any code walking this list meets repeated _SEP entries. Bound IDs such as
    /// screenshot mode, the map editor keys and the debug key are not in it.
    /// </summary>
    public static List<HotKeyID> customisableHotKeys;

    /// <summary>
    /// Keys that TryChangeHotKey refuses outright and that IsValidKeyCode reports as invalid.
    /// </summary>
    public static HashSet<KeyCode> invalidCustomisationKeyCodesHash;

    /// <summary>
    /// Raised by TryChangeHotKey with the one ID just rebound.
    /// </summary>
    public static event System.Action<HotKeyID> onHotKeyChanged;
    /// <summary>
    /// Raised only by OnHotkeysChanged, never by TryChangeHotKey.
    /// </summary>
    public static event System.Action onAllHotKeysChanged;

    static HotKeys ()
    {
        // Dictionary.Add throws on a repeated ID, so each ID may be added only once below.
        // Repeated keys are allowed.
        defaultHotkeys = new Dictionary<HotKeyID, KeyCode>(HotKeyIDComparer.instance);

        defaultHotkeys.Add(HotKeyID.ConstructionFlip, KeyCode.F);
        defaultHotkeys.Add(HotKeyID.ConstructionRotate, KeyCode.R);
        defaultHotkeys.Add(HotKeyID.ConstructionHeightAdjust, KeyCode.LeftControl);
        defaultHotkeys.Add(HotKeyID.ConstructionRemove, KeyCode.B);
        defaultHotkeys.Add(HotKeyID.ConstructionDismantle, KeyCode.G);
        defaultHotkeys.Add(HotKeyID.ConstructionSculpt, KeyCode.N);
        defaultHotkeys.Add(HotKeyID.ConstructionBuild, KeyCode.BackQuote);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildRoads, KeyCode.Alpha1);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildPaths, KeyCode.Alpha2);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatResidential, KeyCode.Alpha3);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatFood1, KeyCode.Alpha4);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatFood2, KeyCode.Alpha5);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatResourceCollection, KeyCode.Alpha6);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatMilitary, KeyCode.Alpha7);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatProduction, KeyCode.Alpha8);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatResearch, KeyCode.Alpha9);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatStorage, KeyCode.Alpha0);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatSpecial, KeyCode.Minus);
        defaultHotkeys.Add(HotKeyID.ConstructionBuildCatTransport, KeyCode.Equals);
        defaultHotkeys.Add(HotKeyID.ConstructionChangeLevel, KeyCode.Tab);

        defaultHotkeys.Add(HotKeyID.SelectionUpgrade, KeyCode.U);
        defaultHotkeys.Add(HotKeyID.SelectionTrack, KeyCode.J);
        defaultHotkeys.Add(HotKeyID.SelectionTogglePrioritisation, KeyCode.P);
        defaultHotkeys.Add(HotKeyID.RemoveSkipWarning, KeyCode.LeftAlt);
        defaultHotkeys.Add(HotKeyID.SelectionCopySettings, KeyCode.C);
        defaultHotkeys.Add(HotKeyID.SelectionPasteSettings, KeyCode.V);

        defaultHotkeys.Add(HotKeyID.CameraPanLeft, KeyCode.A);
        defaultHotkeys.Add(HotKeyID.CameraPanRight, KeyCode.D);
        defaultHotkeys.Add(HotKeyID.CameraPanForward, KeyCode.W);
        defaultHotkeys.Add(HotKeyID.CameraPanBack, KeyCode.S);
        defaultHotkeys.Add(HotKeyID.CameraPanLeft2, KeyCode.LeftArrow);
        defaultHotkeys.Add(HotKeyID.CameraPanRight2, KeyCode.RightArrow);
        defaultHotkeys.Add(HotKeyID.CameraPanForward2, KeyCode.UpArrow);
        defaultHotkeys.Add(HotKeyID.CameraPanBack2, KeyCode.DownArrow);
        defaultHotkeys.Add(HotKeyID.CameraRotateLeft, KeyCode.Q);
        defaultHotkeys.Add(HotKeyID.CameraRotateRight, KeyCode.E);
        defaultHotkeys.Add(HotKeyID.CameraTiltUp, KeyCode.KeypadPlus);
        defaultHotkeys.Add(HotKeyID.CameraTiltDown, KeyCode.KeypadMinus);
        defaultHotkeys.Add(HotKeyID.CameraReturnToHeadquarters, KeyCode.H);
        defaultHotkeys.Add(HotKeyID.CameraFastPan, KeyCode.LeftShift);
        defaultHotkeys.Add(HotKeyID.CameraFastPan2, KeyCode.RightShift);
        defaultHotkeys.Add(HotKeyID.CameraZoomIn, KeyCode.RightBracket);
        defaultHotkeys.Add(HotKeyID.CameraZoomOut, KeyCode.LeftBracket);
        defaultHotkeys.Add(HotKeyID.CameraGoToLastNotification, KeyCode.Mouse2);

        defaultHotkeys.Add(HotKeyID.ToggleMap, KeyCode.M);
        defaultHotkeys.Add(HotKeyID.ToggleTechPanel, KeyCode.T);
        defaultHotkeys.Add(HotKeyID.ToggleScreenshotMode, KeyCode.F10);
        defaultHotkeys.Add(HotKeyID.TogglePostcardCapture, KeyCode.Return);

        defaultHotkeys.Add(HotKeyID.GameSpeedIncrease, KeyCode.X);
        defaultHotkeys.Add(HotKeyID.GameSpeedDecrease, KeyCode.Z);
        defaultHotkeys.Add(HotKeyID.GameSpeedPause, KeyCode.Space);

        defaultHotkeys.Add(HotKeyID.CustomView1, KeyCode.Keypad1);
        defaultHotkeys.Add(HotKeyID.CustomView2, KeyCode.Keypad2);
        defaultHotkeys.Add(HotKeyID.CustomView3, KeyCode.Keypad3);
        defaultHotkeys.Add(HotKeyID.CustomView4, KeyCode.Keypad4);
        defaultHotkeys.Add(HotKeyID.CustomView5, KeyCode.Keypad5);
        defaultHotkeys.Add(HotKeyID.CustomView6, KeyCode.Keypad6);
        defaultHotkeys.Add(HotKeyID.CustomView7, KeyCode.Keypad7);
        defaultHotkeys.Add(HotKeyID.CustomView8, KeyCode.Keypad8);
        defaultHotkeys.Add(HotKeyID.CustomView9, KeyCode.Keypad9);

        defaultHotkeys.Add(HotKeyID.ShowGridCoord, KeyCode.Comma);
        defaultHotkeys.Add(HotKeyID.ToggleFixedCoordOverlayDisplayType, KeyCode.Period);
        defaultHotkeys.Add(HotKeyID.ToggleFixedCoordOverlayColourType, KeyCode.Slash);

        // Map editor hotkeys
        defaultHotkeys.Add(HotKeyID.MapEditorChangeBrushSize, KeyCode.F);
        // Map editor IDs reuse F, G, R and Alpha1 to Alpha7, both among themselves and with
        // construction keys. TryChangeHotKey ignores map editor bindings when it looks for
        // clashes, so these shared defaults don't block rebinding.
        defaultHotkeys.Add(HotKeyID.MapEditorChangeFlow, KeyCode.G);
        defaultHotkeys.Add(HotKeyID.MapEditorChangeScale, KeyCode.F);
        defaultHotkeys.Add(HotKeyID.MapEditorChangeRotation, KeyCode.R);
        defaultHotkeys.Add(HotKeyID.MapEditorChangeYPosition, KeyCode.G);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectGodSculpt, KeyCode.Alpha1);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectPaintTerrain, KeyCode.Alpha2);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectPaintFlora, KeyCode.Alpha3);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectPaintMoutainMines, KeyCode.Alpha4);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectPaintNaturalResources, KeyCode.Alpha5);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectFish, KeyCode.Alpha6);
        defaultHotkeys.Add(HotKeyID.MapEditorSelectRemoveBrush, KeyCode.Alpha7);

        // Debug
        defaultHotkeys.Add(HotKeyID.DebugClearConsole, KeyCode.Delete);


        // Uses the same comparer as defaultHotkeys and stays empty until Init or a caller fills
        // it.
        hotkeyDict = new Dictionary<HotKeyID, KeyCode>(HotKeyIDComparer.instance);

        customisableHotKeys = new List<HotKeyID>
        {
            HotKeyID.CameraPanLeft,
            HotKeyID.CameraPanRight,
            HotKeyID.CameraPanForward,
            HotKeyID.CameraPanBack,
            HotKeyID.CameraRotateLeft,
            HotKeyID.CameraRotateRight,
            HotKeyID.CameraTiltUp,
            HotKeyID.CameraTiltDown,
            HotKeyID.CameraZoomIn,
            HotKeyID.CameraZoomOut,
            HotKeyID.CameraFastPan,
            HotKeyID.CameraReturnToHeadquarters,
            HotKeyID.CameraGoToLastNotification,
            HotKeyID._SEP,
            HotKeyID.CameraPanLeft2,
            HotKeyID.CameraPanRight2,
            HotKeyID.CameraPanForward2,
            HotKeyID.CameraPanBack2,
            HotKeyID.CameraFastPan2,
            HotKeyID._SEP,
            HotKeyID.ConstructionFlip,
            HotKeyID.ConstructionRotate,
            HotKeyID.ConstructionHeightAdjust,
            HotKeyID.ConstructionChangeLevel,
            HotKeyID._SEP,
            HotKeyID.ConstructionBuild,
            HotKeyID.ConstructionBuildRoads,
            HotKeyID.ConstructionBuildPaths,
            HotKeyID.ConstructionBuildCatResidential,
            HotKeyID.ConstructionBuildCatFood1,
            HotKeyID.ConstructionBuildCatFood2,
            HotKeyID.ConstructionBuildCatResourceCollection,
            HotKeyID.ConstructionBuildCatMilitary,
            HotKeyID.ConstructionBuildCatProduction,
            HotKeyID.ConstructionBuildCatResearch,
            HotKeyID.ConstructionBuildCatStorage,
            HotKeyID.ConstructionBuildCatSpecial,
            HotKeyID.ConstructionBuildCatTransport,
            HotKeyID._SEP,
            HotKeyID.ConstructionRemove,
            HotKeyID.ConstructionDismantle,
            HotKeyID.ConstructionSculpt,
            HotKeyID._SEP,
            HotKeyID.ToggleMap,
            HotKeyID.ToggleTechPanel,
            HotKeyID._SEP,
            HotKeyID.GameSpeedIncrease,
            HotKeyID.GameSpeedDecrease,
            HotKeyID.GameSpeedPause,
            HotKeyID._SEP,

            HotKeyID.SelectionUpgrade,
            HotKeyID.SelectionTogglePrioritisation,
            HotKeyID.SelectionCopySettings,
            HotKeyID.SelectionPasteSettings,
            HotKeyID.SelectionTrack,
            HotKeyID.RemoveSkipWarning,
            HotKeyID.ShowGridCoord,
            HotKeyID._SEP,

            HotKeyID.CustomView1,
            HotKeyID.CustomView2,
            HotKeyID.CustomView3,
            HotKeyID.CustomView4,
            HotKeyID.CustomView5,
            HotKeyID.CustomView6,
            HotKeyID.CustomView7,
            HotKeyID.CustomView8,
            HotKeyID.CustomView9
        };

        invalidCustomisationKeyCodesHash = new HashSet<KeyCode>();
        invalidCustomisationKeyCodesHash.Add(KeyCode.Escape);
        invalidCustomisationKeyCodesHash.Add(KeyCode.Mouse0);
        invalidCustomisationKeyCodesHash.Add(KeyCode.Mouse1);
    }


    /// <summary>
    /// An empty table takes every default. Otherwise only IDs in defaultHotkeys that are absent
    /// from hotkeyDict get their default key, so bindings already placed in hotkeyDict before this
    /// call survive.
    /// </summary>
    public static void Init ()
    {
        if (hotkeyDict.Count == 0)
        {
            SetToDefault();
        }
        else
        { // Validate that all new hotkeys exist
            foreach (var kvp in defaultHotkeys)
            {
                if (!hotkeyDict.ContainsKey(kvp.Key))
                {
                    hotkeyDict[kvp.Key] = defaultHotkeys[kvp.Key];
                }
            }
        }


        // Validate hotkeys are correct
        if (!hotkeyDict.ContainsKey(HotKeyID.ConstructionBuildCatFood2) || hotkeyDict[HotKeyID.ConstructionBuildCatFood2] == hotkeyDict[HotKeyID.ConstructionBuildCatResourceCollection])
        {
            // Runs when Food2 and ResourceCollection share a key. For example, if both are on
            // Alpha5, the eight category IDs from Food2 to Transport are reset to Alpha5, Alpha6,
            // Alpha7, Alpha8, Alpha9, Alpha0, Minus and Equals, which also separates the pair.
            AdjustHotkeysForMenuChange();
        }
    }

    /// <summary>
    /// Resets only the eight category bindings from Food2 to Transport. Residential, Food1 and
    /// every other binding keep their current keys. Each listed ID must exist in defaultHotkeys,
    /// because the dictionary indexer throws on a missing key.
    /// </summary>
    private static void AdjustHotkeysForMenuChange ()
    {
        // Needed because a change to the build menu requires the keys to be shuffled around a bit.
        hotkeyDict[HotKeyID.ConstructionBuildCatFood2] = defaultHotkeys[HotKeyID.ConstructionBuildCatFood2];

        hotkeyDict[HotKeyID.ConstructionBuildCatResourceCollection] = defaultHotkeys[HotKeyID.ConstructionBuildCatResourceCollection];
        hotkeyDict[HotKeyID.ConstructionBuildCatProduction] = defaultHotkeys[HotKeyID.ConstructionBuildCatProduction];
        hotkeyDict[HotKeyID.ConstructionBuildCatResearch] = defaultHotkeys[HotKeyID.ConstructionBuildCatResearch];
        hotkeyDict[HotKeyID.ConstructionBuildCatStorage] = defaultHotkeys[HotKeyID.ConstructionBuildCatStorage];
        hotkeyDict[HotKeyID.ConstructionBuildCatSpecial] = defaultHotkeys[HotKeyID.ConstructionBuildCatSpecial];
        hotkeyDict[HotKeyID.ConstructionBuildCatMilitary] = defaultHotkeys[HotKeyID.ConstructionBuildCatMilitary];
        hotkeyDict[HotKeyID.ConstructionBuildCatTransport] = defaultHotkeys[HotKeyID.ConstructionBuildCatTransport];
    }

    /// <summary>
    /// Overwrites every ID that has a default with its default key. An entry in hotkeyDict that has
    /// no default would be left as it is.
    /// </summary>
    private static void SetToDefault ()
    {
        foreach (var kvp in defaultHotkeys)
        {
            hotkeyDict[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Meant for edits made straight to hotkeyDict. It emits the same "hotKeysChanged" game event
    /// as a single rebind and then raises onAllHotKeysChanged, but raises onHotKeyChanged for no
    /// ID.
    /// </summary>
    public static void OnHotkeysChanged ()
    {
        GameEventAggregator.Emit("hotKeysChanged");

        onAllHotKeysChanged?.Invoke();
    }

    /// <summary>
    /// True when the live key differs from the default. Both lookups throw KeyNotFoundException if
    /// the ID is missing from either table.
    /// </summary>
    public static bool IsCustomised (HotKeyID hotKeyId)
    {
        return hotkeyDict[hotKeyId] != defaultHotkeys[hotKeyId];
    }

    /// <summary>
    /// Checks a candidate key against the default without reading or changing the live binding. For
    /// example, ConstructionRotate with R gives false, and with Y gives true.
    /// </summary>
    public static bool IsCustomised (HotKeyID hotKeyId, KeyCode keyCode)
    {
        return keyCode != defaultHotkeys[hotKeyId];
    }

    /// <summary>
    /// Only Escape, Mouse0 and Mouse1 fail. Clashes with other bindings are not checked here.
    /// </summary>
    public static bool IsValidKeyCode (KeyCode keyCode)
    {
        return !invalidCustomisationKeyCodesHash.Contains(keyCode);
    }


    /// <summary>
    /// On failure hotkeyDict is left unchanged and existingHotKeyId says why: _BANNED for a refused
    /// key, or the ID that already holds the key. Rebinding an ID to the key it already has
    /// succeeds, because its own entry is skipped.
    /// </summary>
    public static bool TryChangeHotKey (HotKeyID hotKeyId, KeyCode keyCode, out HotKeyID existingHotKeyId)
    {
        if (invalidCustomisationKeyCodesHash.Contains(keyCode))
        {
            existingHotKeyId = HotKeyID._BANNED;
            return false;
        }

        // Searches every binding except map editor ones, whose defaults already share keys with
        // other IDs.
        foreach (var kvp in hotkeyDict)
        {
            // Stops at the first clash in dictionary enumeration order. For example, with the
            // defaults, binding CameraZoomIn to F returns false with ConstructionFlip, while
            // MapEditorChangeBrushSize and MapEditorChangeScale, also on F, are passed over. A map
            // editor ID being rebound is still checked against every non-map-editor binding.
            if (kvp.Value == keyCode && kvp.Key != hotKeyId && !IsMapEditorHotKey(kvp.Key))
            {
                existingHotKeyId = kvp.Key;
                return false;
            }
        }

        hotkeyDict[hotKeyId] = keyCode;

        // Listeners run before the game event is emitted, and both see the new key already stored.
        onHotKeyChanged?.Invoke(hotKeyId);

        GameEventAggregator.Emit("hotKeysChanged");

        existingHotKeyId = HotKeyID._NONE;

        return true;
    }

    /// <summary>
    /// Classifies an ID by its enum member name with an ordinal prefix match, so renaming an ID
    /// changes whether it counts. It builds a string on each call, which means once per binding in
    /// TryChangeHotKey's loop.
    /// </summary>
    private static bool IsMapEditorHotKey (HotKeyID hotKeyId)
    {
        return hotKeyId.ToString().StartsWith("MapEditor", System.StringComparison.Ordinal);
    }
}
