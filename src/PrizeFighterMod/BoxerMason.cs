/*
 * Spawns the boxer at roster index 7, whose definition in Career.Fighters is Mason.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerMason : BoxerNpc { internal override int Slot => 7; }
