/*
 * Spawns the boxer at roster index 6, whose definition in Career.Fighters is Reyes.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerReyes : BoxerNpc { internal override int Slot => 6; }
