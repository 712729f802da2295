/*
 * Spawns the boxer at roster index 4, whose definition in Career.Fighters is Petrov.
 */
using UnityEngine;

namespace PrizeFighterMod;

public sealed class BoxerPetrov : BoxerNpc { internal override int Slot => 4; }
