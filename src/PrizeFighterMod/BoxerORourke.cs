/*
 * Spawns the boxer at roster index 2, whose definition in Career.Fighters is O'Rourke.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerORourke : BoxerNpc { internal override int Slot => 2; }
