/*
 * Spawns the boxer at roster index 0, Cruz, whatever his current ladder rank.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerCruz : BoxerNpc { internal override int Slot => 0; }
