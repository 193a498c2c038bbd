/*
 * Rewrites a pair of result values in place, based on a pair of base values and a fixed grid of
 * rules. All four inputs must be even numbers from 0 to 14. The base pair selects an eight-row
 * grid from a dictionary keyed by Key. Half of result1 picks the row and half of result2 picks the
 * cell in that row. The cell then does one of four things: leaves the results alone, copies the
 * base pair into them, sets both to 16, or writes two hex digits into them. The dictionary is
 * built once when the type initializes and is only read after that.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds the rule grids and the single public entry point. Callers pass their values in and receive
/// the outcome through ref parameters, since the class has no instances and keeps no per-call
/// state.
/// </summary>
public static class FloorTileLayerSegmentOverlayResolver
{
    // Each base pair has eight rows, one per result1 value (0, 2, ... 14). A row has
    // eight cells, one per result2 value. "." leaves the result unchanged, "B" takes
    // the base pair, "X" sets both values to 16. Any other cell holds the new
    // result1 and result2 as two hex digits.
    private static readonly Dictionary<int, string[]> Rules = new Dictionary<int, string[]>
    {
        { Key(0, 2), new[] {
            ". . B B B B B B",
            "X . X X X X X X",
            "X B . X X X X X",
            "X B B . X X X X",
            "X B B B . X X X",
            "X B B B B . X X",
            "X B B B B B . X",
            "X B B B B B B ." } },
        { Key(0, 4), new[] {
            ". . . B B B B B",
            "24 . . 24 24 24 24 24",
            "X 02 . X X X X X",
            "X 02 B . X X X X",
            "X 02 B B . X X X",
            "X 02 B B B . X X",
            "X 02 B B B B . X",
            "X 02 B B B B B ." } },
        { Key(0, 6), new[] {
            ". . . . B B B B",
            "26 . B . 26 26 26 26",
            "46 B . . 46 46 46 46",
            "X 02 04 . X X X X",
            "X 02 04 B . X X X",
            "X 02 04 B B . X X",
            "X 02 04 B B B . X",
            "X 02 04 B B B B ." } },
        { Key(0, 8), new[] {
            ". . . . . B B B",
            "28 . . . . 28 28 28",
            "48 B . . . 48 48 48",
            "68 B B . . 68 68 68",
            "X 02 04 06 . X X X",
            "X 02 04 06 B . X X",
            "X 02 04 B B B . X",
            "X 02 04 B B B B ." } },
        { Key(0, 10), new[] {
            ". . . . . . B B",
            "2A . . . . . 2A 2A",
            "4A B . . . . 4A 4A",
            "6A B B . . . 6A 6A",
            "8A . B B . . 8A 8A",
            "X 02 04 06 08 . X X",
            "X 02 04 06 08 B . X",
            "X 02 04 06 08 B B ." } },
        { Key(0, 12), new[] {
            ". . . . . . . B",
            "2C . . . . . . 2C",
            "4C B . . . . . 4C",
            "6C . B . . . . 6C",
            "8C . . B . . . 8C",
            "AC . . . B . . AC",
            "X 02 04 06 08 0A . X",
            "X 02 04 06 08 0A B ." } },
        { Key(0, 14), new[] {
            ". . . . . . . .",
            "2E . . . . . . .",
            "4E . . . . . . .",
            "6E . . . . . . .",
            "8E . . . . . . .",
            "AE . . . . . . .",
            "CE . . . . . . .",
            "X 02 04 06 08 0A 0C ." } },
        { Key(2, 0), new[] {
            ". X 24 26 28 2A 2C 2E",
            ". . . . . . . .",
            ". 40 . . . . . .",
            ". 60 . . . . . .",
            ". 80 . . . . . .",
            ". A0 . . . . . .",
            ". C0 . . . . . .",
            ". E0 . . . . . ." } },
        { Key(2, 4), new[] {
            ". X B B B B B B",
            "B . . B B B B B",
            "X X . X X X X X",
            "X X B . X X X X",
            "X X B B . X X X",
            "X X B B B . X X",
            "X X B B B B . X",
            "X X B B B B B ." } },
        { Key(2, 6), new[] {
            ". X 24 B B B B B",
            "B . . . B B B B",
            "46 46 . . 46 46 46 46",
            "X X 24 . X X X X",
            "X X 24 B . X X X",
            "X X 24 B B . X X",
            "X X 24 B B B . X",
            "X X 24 B B B B ." } },
        { Key(2, 8), new[] {
            ". X 24 26 B B B B",
            "B . . . . B B B",
            "48 48 . . . 48 48 48",
            "68 68 B . . 68 68 68",
            "X X 24 26 . X X X",
            "X X 24 26 B . X X",
            "X X 24 26 B B . X",
            "X X 24 26 B B B ." } },
        { Key(2, 10), new[] {
            ". X 24 26 28 B B B",
            "B . . . . . B B",
            "4A 4A . . . . 4A 4A",
            "6A 6A B . . . 6A 6A",
            "8A 8A B B . . 8A 8A",
            "X X 24 26 28 . X X",
            "X X 24 26 28 B . X",
            "X X 24 26 28 B B ." } },
        { Key(2, 12), new[] {
            ". X 24 26 28 2A B B",
            "B . . . . . . B",
            "4C 4C . . . . . 4C",
            "6C 6C B . . . . 6C",
            "8C 8C B B . . . 8C",
            "AC AC . B B . . AC",
            "X X 24 26 28 2A . X",
            "X X 24 26 28 2A B ." } },
        { Key(2, 14), new[] {
            ". X 24 26 28 2A 2C B",
            "B . . . . . . .",
            "4E 4E . . . . . .",
            "6E 6E B . . . . .",
            "8E 8E B B . . . .",
            "AE AE . . B . . .",
            "CE CE . . B B . .",
            "X X 24 26 28 2A 2C ." } },
        { Key(4, 0), new[] {
            ". X X 46 48 4A 4C 4E",
            "B . X 46 48 4A 4C 4E",
            ". B . . . . . .",
            ". 60 60 . . . . .",
            ". 80 80 B . . . .",
            ". A0 A0 . B . . .",
            ". C0 C0 . . B . .",
            ". E0 E0 . . . B ." } },
        { Key(4, 2), new[] {
            ". . 02 . . . . .",
            "40 . X 46 48 4A 4C 4E",
            ". . . . . . . .",
            ". . 62 . . . . .",
            ". . 82 . . . . .",
            ". . A2 . . . . .",
            ". . C2 . . . . .",
            ". . E2 . . . . ." } },
        { Key(4, 6), new[] {
            ". X X B B B B B",
            "B . X B B B B B",
            "B B . . B B B B",
            "X X X . X X X X",
            "X X X B . X X X",
            "X X X B B . X X",
            "X X X B B B . X",
            "X X X B B B B ." } },
        { Key(4, 8), new[] {
            ". X X 46 B B B B",
            "B . X 46 B B B B",
            "B B . . . B B B",
            "68 68 68 . . 68 68 68",
            "X X X 46 . X X X",
            "X X X 46 B . X X",
            "X X X 46 B B . X",
            "X X X 46 B B B ." } },
        { Key(4, 10), new[] {
            ". X X 46 48 B B B",
            "B . X 46 B B B B",
            "B B . . . . B B",
            "6A 6A 6A . . . 6A 6A",
            "8A 8A 8A B . . 8A 8A",
            "X X X 46 48 . X X",
            "X X X 46 48 B . B",
            "X X X 46 48 B B ." } },
        { Key(4, 12), new[] {
            ". X X 46 48 4A B B",
            "B . X 46 48 4A B B",
            "B B . . . . . B",
            "6C 6C 6C . . . . 6C",
            "8C 8C 8C B . . . 8C",
            "AC AC AC B B . . AC",
            "X X X 46 48 4A . X",
            "X X X 46 48 4A B ." } },
        { Key(4, 14), new[] {
            ". X X 46 48 4A 4C B",
            "B . X 46 48 4A 4C B",
            "B B . . . . . .",
            "6E 6E 6E . . . . .",
            "8E 8E 8E B . . . .",
            "AE AE AE B B . . .",
            "CE CE CE . B B . .",
            "X X X 46 48 4A 4C ." } },
        { Key(6, 0), new[] {
            ". X X X 68 6A 6C 6E",
            "B . X X 68 6A 6C 6E",
            "B B . X 68 6A 6C 6E",
            ". B B . . . . .",
            ". 80 80 80 . . . .",
            ". A0 A0 A0 B . . .",
            ". C0 C0 C0 B B . .",
            ". E0 E0 E0 . B B ." } },
        { Key(6, 2), new[] {
            ". . 02 02 . . B B",
            "60 . X X 68 6A 6C 6E",
            "60 B . X 68 6A 6C 6E",
            ". . B . . . . .",
            ". . 82 82 . . . .",
            ". . A2 A2 B . . .",
            ". . C2 C2 B B . .",
            ". . E2 E2 . . B ." } },
        { Key(6, 4), new[] {
            ". . . 04 . . . .",
            ". . . 24 . . . .",
            "60 62 . X 68 6A 6C 6E",
            ". . . . . . . .",
            ". . . 84 . . . .",
            ". . . A4 . . . .",
            ". . . C4 . . . .",
            ". . . E4 . . . ." } },
        { Key(6, 8), new[] {
            ". X X X B B B B",
            "B . X X B B B B",
            "B B . X B B B B",
            "B B B . . B B B",
            "X X X X . X X X",
            "X X X X B . X X",
            "X X X X B B . X",
            "X X X X B B B ." } },
        { Key(6, 10), new[] {
            ". X X X 68 B B B",
            "B . X X 68 B B B",
            "B B . X 68 B B B",
            "B B B . . . B B",
            "8A 8A 8A 8A . . 8A 8A",
            "X X X X 68 . X X",
            "X X X X 68 B . X",
            "X X X X 68 B B ." } },
        { Key(6, 12), new[] {
            ". X X X 68 6A B B",
            "B . X X 68 6A B B",
            "B B . X 68 6A B B",
            "B B B . . . . B",
            "8C 8C 8C 8C . . . 8C",
            "AC AC AC AC B . . AC",
            "X X X X 68 6A . X",
            "X X X X 68 6A B ." } },
        { Key(6, 14), new[] {
            ". X X X 68 6A 6C B",
            "B . X X X 6A 6C B",
            "B B . B 68 6A 6C B",
            "B B B . . . . .",
            "8E 8E 8E 8E . . . .",
            "AE AE AE AE B . . .",
            "CE CE CE CE B B . .",
            "X X X X 68 6A 6C ." } },
        { Key(8, 0), new[] {
            ". X X X X 8A 8C 8E",
            "B . X X X 8A 8C 8E",
            "B B . X X 8A 8C 8E",
            "B B B . X 8A 8C 8E",
            ". B B B . . . .",
            ". A0 A0 A0 A0 . . .",
            ". C0 C0 C0 C0 B . .",
            ". E0 E0 E0 E0 B B ." } },
        { Key(8, 2), new[] {
            ". . 02 02 02 . B B",
            "80 . X X X 8A 8C 8E",
            "80 B . X X 8A 8C 8E",
            "80 B B . X 8A 8C 8E",
            ". . B B . . . .",
            ". . A2 A2 A2 . . .",
            ". . C2 C2 C2 B . .",
            ". . E2 E2 E2 B B ." } },
        { Key(8, 4), new[] {
            ". . . 04 04 . . B",
            "B . . 24 24 . . .",
            "80 82 . X X 8A 8C 8E",
            "80 82 B . X 8A 8C 8E",
            ". . . B . . . .",
            ". . . A4 A4 . . .",
            ". . . C4 C4 B . .",
            ". . . E4 E4 . B ." } },
        { Key(8, 6), new[] {
            ". . . . 06 . . .",
            ". . . . 26 . . .",
            ". . . . 46 . . .",
            "80 82 84 . X 8A 8C 8E",
            ". . . . . . . .",
            ". . . . A6 . . .",
            ". . . . C6 . . .",
            ". . . . E6 . . ." } },
        { Key(8, 8), new[] {
            ". X X X X B B B",
            "B . X X X B B B",
            "B B . X X B B B",
            "B B B . X B B B",
            "B B B B . . B B",
            "X X X X X . X X",
            "X X X X X B . X",
            "X X X X X B B ." } },
        { Key(8, 10), new[] {
            ". X X X X 8A B B",
            "B . X X X 8A B B",
            "B B . X X 8A B B",
            "B B B . X 8A B B",
            "B B B B . . . B",
            "AC AC AC AC AC . . AC",
            "X X X X X 8A . X",
            "X X X X X 8A X ." } },
        { Key(8, 12), new[] {
            ". X X X X 8A 8C B",
            "B . X X X 8A 8C B",
            "B B . X X 8A 8C B",
            "B B B . X 8A 8C B",
            "B B B B . . . .",
            "AE AE AE AE AE . . .",
            "CE CE CE CE CE B . .",
            "X X X X X 8A 8C ." } },
        { Key(8, 14), new[] {
            ". X X X X 8A 8C B",
            "B . X X X 8A 8C B",
            "B B . X X 8A 8C B",
            "B B B . X 8A 8C B",
            "B B B B . . . .",
            "AE AE AE AE AE . . .",
            "CE CE CE CE CE B . .",
            "X X X X X 8A 8C ." } },
        { Key(10, 0), new[] {
            ". X X X X X AC AE",
            "B . X X X X AC AE",
            "B B . X X X AC AE",
            "B B B . X X AC AE",
            "B B B B . X AC AE",
            ". B B B B . . .",
            ". C0 C0 C0 C0 C0 . .",
            ". E0 E0 E0 E0 E0 E0 ." } },
        { Key(10, 2), new[] {
            ". . 02 02 02 02 B B",
            "A0 . X X X X AC AE",
            "A0 B . X X X AC AE",
            "A0 B B . X X AC AE",
            "A0 B B B . X AC AE",
            ". . B B B . . .",
            ". . C2 C2 C2 C2 . .",
            ". . E2 E2 E2 E2 B ." } },
        { Key(10, 4), new[] {
            ". . . 04 04 04 B B",
            "B . . 24 24 24 . B",
            "A0 A2 . X X X AC AE",
            "A0 A2 B . X X AC AE",
            "A0 A2 B B . X AC AE",
            ". . . B B . . .",
            ". . . C4 C4 C4 . .",
            ". . . E4 E4 E4 B ." } },
        { Key(10, 6), new[] {
            ". . . . 06 06 B B",
            "B . . . 26 26 . .",
            "B B . . 46 46 . .",
            "A0 A2 A4 . X X AC AE",
            "A0 A2 A4 B . X AC AE",
            ". . . . B . . .",
            ". . . . C6 C6 . .",
            ". . . . E6 E6 B ." } },
        { Key(10, 8), new[] {
            ". . . . . 08 . .",
            ". . . . . 28 . .",
            ". . . . . 48 . .",
            ". . . . . 6A . .",
            "A0 A2 A4 A6 . X AC AE",
            ". . . . . . . .",
            ". . . . . C8 . .",
            ". . . . . E8 . ." } },
        { Key(10, 12), new[] {
            ". X X X X X B B",
            "B . X X X X B B",
            "B B . X X X B B",
            "B B B . X X B B",
            "B B B B . X B B",
            "B B B B B . . B",
            "X X X X X X . X",
            "X X X X X X B ." } },
        { Key(10, 14), new[] {
            ". X X X X X AC B",
            "B . X X X X AC B",
            "B B . X X X AC B",
            "B B B . X X AC B",
            "B B B B . X AC B",
            "B B B B B . . .",
            "CE CE CE CE CE CE . .",
            "X X X X X X AC ." } },
        { Key(12, 0), new[] {
            ". X X X X X X CE",
            "B . X X X X X CE",
            "B B . X X X X CE",
            "B B B . X X X CE",
            "B B B B . X X CE",
            "B B B B B . X CE",
            ". B B B B B . .",
            ". E0 E0 E0 E0 E0 E0 ." } },
        { Key(12, 2), new[] {
            ". . 02 02 02 02 02 B",
            "C0 . X X X X X CE",
            "C0 B . X X X X CE",
            "C0 B B . X X X CE",
            "C0 B B B . X X CE",
            "C0 B B B B . X CE",
            ". . B B B B . .",
            ". . E2 E2 E2 E2 E2 ." } },
        { Key(12, 4), new[] {
            ". . . 04 04 04 04 B",
            "B . . 24 24 24 24 B",
            "C0 C2 . X X X X CE",
            "C0 C2 B . X X X CE",
            "C0 C2 B B . X X CE",
            "C0 C2 B B B . X CE",
            ". . . B B B . .",
            ". . . E4 E4 E4 E4 ." } },
        { Key(12, 6), new[] {
            ". . . . 06 06 06 B",
            "B . . . 26 26 26 B",
            "B B . . 46 46 46 .",
            "C0 C2 C4 . X X X CE",
            "C0 C2 C4 B . X X CE",
            "C0 C2 C4 B B . X CE",
            ". . . . B B . .",
            ". . . . E6 E6 E6 ." } },
        { Key(12, 8), new[] {
            ". . . . . 08 08 B",
            "B . . . . 28 28 B",
            ". B . . . 48 48 .",
            ". . B . . 68 68 .",
            "C0 C2 C4 C6 . X X CE",
            "C0 C2 C4 C6 B . X CE",
            ". . . . . B . .",
            ". . . . . E8 EA ." } },
        { Key(12, 10), new[] {
            ". . . . . . . .",
            ". . . . . . 2A .",
            ". . . . . . 4A .",
            ". . . . . . 6A .",
            ". . . . . . 8A .",
            "C0 C2 C4 C6 C8 . X CE",
            ". . . . . . . .",
            ". . . . . . EA ." } },
        { Key(12, 14), new[] {
            ". X X X X X X B",
            "B . X X X X X B",
            "B B . X X X X B",
            "B B B . X X X B",
            "B B B B . X X B",
            "B B B B B . X B",
            "B B B B B B . .",
            "X X X X X X X ." } },
        { Key(14, 0), new[] {
            ". X X X X X X X",
            "B . X X X X X X",
            "B B . X X X X X",
            "B B B . X X X X",
            "B B B B . X X X",
            "B B B B B . X X",
            "B B B B B B . X",
            ". B B B B B B ." } },
        { Key(14, 2), new[] {
            ". . 02 02 02 02 02 02",
            "E0 . X X X X X X",
            "E0 B . X X X X X",
            "E0 B B . X X X X",
            "E0 B B B . X X X",
            "E0 B B B B . X X",
            "E0 B B B B B . X",
            ". . B B B B B ." } },
        { Key(14, 4), new[] {
            ". . . 04 04 04 04 04",
            "B . . 24 24 24 24 24",
            "E0 E2 . X X X X X",
            "E0 E2 B . X X X X",
            "E0 E2 B B . X X X",
            "E0 E2 B B B . X X",
            "E0 E2 B B B B . X",
            ". . . B B B B ." } },
        { Key(14, 6), new[] {
            ". . . . 06 06 06 06",
            "B . . . 26 26 26 26",
            "B B . . 46 46 46 46",
            "E0 E2 E4 . X X X X",
            "E0 E2 E6 B . X X X",
            "E0 E2 E6 B B . X X",
            "E0 E2 E4 B B B . X",
            ". . . . B B B ." } },
        { Key(14, 8), new[] {
            ". . . . . 08 08 08",
            "B . . . . 28 28 28",
            "B B . . . 48 48 48",
            ". B B . . 68 68 68",
            "E0 E2 E4 E6 . X X X",
            "E0 E2 E4 E6 B . X X",
            "E0 E2 E4 E6 B B . X",
            ". . . . . B B ." } },
        { Key(14, 10), new[] {
            ". . . . . . 0A 0A",
            "B . . . . . 2A 2A",
            "B B . . . . 4A 4A",
            ". B B . . . 6A 6A",
            ". . B B . . 8A 8A",
            "E0 E2 E4 E6 E8 . X X",
            "E0 E2 E4 E6 E8 B . X",
            ". . . . . . B ." } },
        { Key(14, 12), new[] {
            ". . . . . . . 0C",
            ". . . . . . . 2C",
            ". . . . . . . 4C",
            ". . . . . . . 6C",
            ". . . . . . . 8C",
            ". . . . . . . AC",
            "E0 E2 E4 E6 E8 EA . X",
            ". . . . . . . ." } },
    };

    /// <summary>
    /// result1 and result2 are both inputs and outputs. Every early return leaves them exactly as
    /// the caller passed them, so a call either applies one cell of the grid or does nothing. For
    /// example, with bases (0, 4) and results (2, 0), the grid for Key(0, 4) is chosen. Its row 1
    /// is "24 . . 24 24 24 24 24", and cell 0 of that row is "24". The results therefore become 2
    /// and 4.
    /// </summary>
    public static void ResolveSegments(int base1, int base2, ref int result1, ref int result2)
    {
        // This guard rejects odd numbers, negative numbers and anything above 14. That includes
        // the value 16 written by an "X" cell, so passing an X outcome back in changes nothing.
        // The guard also ensures that result1 / 2 and result2 / 2 fall between 0 and 7, which
        // matches the eight rows per grid and the eight cells per row used below.
        if (!IsSegment(base1) || !IsSegment(base2) || !IsSegment(result1) || !IsSegment(result2))
        {
            return;
        }
        string[] rows;
        // Some valid base pairs have no grid, such as (0, 0), (10, 10) or (14, 14). For these
        // pairs the lookup fails and the results stay unchanged. The key for bases (2, 6) is 2 *
        // 16 + 6 = 38.
        if (!Rules.TryGetValue(Key(base1, base2), out rows))
        {
            return;
        }
        // Cells are separated by single spaces, so each row string has to split into at least
        // eight tokens for column index 7 to exist. The row is indexed by result1 and the column
        // by result2, so swapping the two results reads a different cell. For example, with bases
        // (2, 0), results (0, 2) read row 0, cell 1, which is "X". Results (2, 0) instead read row
        // 1, cell 0, which is ".".
        string cell = rows[result1 / 2].Split(' ')[result2 / 2];
        // A "." cell leaves both results untouched. Each grid's diagonal, where result1 equals
        // result2, is "." in most rows, so equal results usually pass through unchanged.
        if (cell == ".")
        {
            return;
        }
        // A "B" cell replaces the results with the base pair, in the same order. For example, with
        // bases (0, 2) and results (0, 4), row 0 is ". . B B B B B B". Cell 2 is "B", so the
        // results become 0 and 2.
        if (cell == "B")
        {
            result1 = base1;
            result2 = base2;
            return;
        }
        // An "X" cell sets both results to 16. This value is outside the 0 to 14 range that
        // IsSegment accepts. Any later call that passes these results back in therefore returns at
        // the first guard without changing them.
        if (cell == "X")
        {
            result1 = 0x10;
            result2 = 0x10;
            return;
        }
        // Any other cell is read as two hex digits. The first digit becomes result1 and the second
        // becomes result2. For example, "24" gives 2 and 4, "AC" gives 10 and 12, and "E0" gives
        // 14 and 0. In cells like these, both digits are even and no larger than 14, so the new
        // results still pass the guard on a later call.
        result1 = Convert.ToInt32(cell.Substring(0, 1), 16);
        result2 = Convert.ToInt32(cell.Substring(1, 1), 16);
    }

    /// <summary>
    /// The check accepts exactly eight values: 0, 2, 4, 6, 8, 10, 12 and 14. Halving them gives
    /// indexes 0 through 7, which is why each grid has eight rows of eight cells. Values such as 1,
    /// 15, 16 or -2 fail the check.
    /// </summary>
    private static bool IsSegment(int value)
    {
        return value >= 0 && value <= 14 && value % 2 == 0;
    }

    /// <summary>
    /// Combines two values into one dictionary key by shifting the first by a factor of 16 and
    /// adding the second. For example, (4, 10) gives 74 and (10, 4) gives 164, so the order of the
    /// bases matters. Because the guard keeps base2 below 16, two different valid pairs never
    /// produce the same key. The same function builds the keys in the Rules initializer, so the
    /// lookup and the table always agree.
    /// </summary>
    private static int Key(int base1, int base2)
    {
        return base1 * 16 + base2;
    }
}
