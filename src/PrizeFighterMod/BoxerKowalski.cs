/*
 * Spawns the boxer at roster index 8, whose definition in Career.Fighters is Kowalski.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerKowalski : BoxerNpc { internal override int Slot => 8; }
