/*
 * Spawns the boxer at roster index 3, whose definition in Career.Fighters is Brooks.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerBrooks : BoxerNpc { internal override int Slot => 3; }
