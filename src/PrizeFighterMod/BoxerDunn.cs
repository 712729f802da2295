/*
 * Spawns the boxer at roster index 9, whose definition in Career.Fighters is Dunn.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerDunn : BoxerNpc { internal override int Slot => 9; }
