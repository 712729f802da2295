/*
 * Spawns the boxer at roster index 1, Mori, whatever his current ladder rank.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerMori : BoxerNpc { internal override int Slot => 1; }
