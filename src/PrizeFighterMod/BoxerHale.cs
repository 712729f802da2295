/*
 * Spawns the boxer at roster index 5, whose definition in Career.Fighters is Hale.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerHale : BoxerNpc { internal override int Slot => 5; }
