using System;
using S1API.Entities;
using S1API.Entities.Schedule;
using UnityEngine;

namespace PrizeFighterMod;

/// <summary>
/// One contender standing at his spawn spot. Each concrete boxer class holds a fighter slot and reads his
/// fighter from there. Appearance and schedule are set in the prefab steps.
/// </summary>
public abstract class BoxerNpc : NPC
{
    /// <summary>
    /// Indexes Career.Fighters and the spawn spot, so it must stay within 0..9.
    /// </summary>
    internal abstract int Slot { get; }
    public override bool IsPhysical => true;

    internal FighterDef Def => Career.Fighters[Slot];

    protected override void ConfigurePrefab(NPCPrefabBuilder builder)
    {
        var d = Def;
        var spawn = Roster.SpawnSpot(Slot);
        builder.WithIdentity(d.NpcId, d.First, d.Last)
            .WithSpawnPosition(spawn)
            .WithAppearanceDefaults(av =>
            {
                av.Gender = 0f;
                av.Height = d.Height;
                av.Weight = d.Weight;
                av.SkinColor = d.Skin;
                av.LeftEyeLidColor = d.Skin;
                av.RightEyeLidColor = d.Skin;
                av.HairPath = d.Hair;
                av.HairColor = d.HairColor;
                // A fixed agitated face, the same for every boxer.
                av.WithFaceLayer("Avatar/Layers/Face/Face_Agitated", Color.black);
                if (d.FacialHair != null) av.WithFaceLayer(d.FacialHair, d.HairColor);
                av.WithBodyLayer("Avatar/Layers/Top/Nipples", d.Skin);
                // Chest layers whose path contains "Hair" take the hair colour; any other chest
                // layer gets a fixed dark blue-grey.
                if (d.ChestLayer != null) av.WithBodyLayer(d.ChestLayer, d.ChestLayer.Contains("Hair") ? d.HairColor : new Color(0.12f, 0.14f, 0.2f));
                av.WithBodyLayer("Avatar/Layers/Bottom/Jorts", d.Trunks);
                // The belt is the trunks colour blended 55% of the way toward white.
                av.WithAccessoryLayer("Avatar/Accessories/Waist/Belt/Belt", Color.Lerp(d.Trunks, Color.white, 0.55f));
                av.WithAccessoryLayer("Avatar/Accessories/Feet/Sneakers/Sneakers", d.Shoes);
            })
            // Stands at his spawn spot.
            .WithSchedule(plan => { plan.WalkTo(spawn, 700); });
    }

    protected override void OnCreated()
    {
        base.OnCreated();
        Roster.Register(this, Slot);
        // Registered first, then the schedule is switched off; a failure here is ignored so
        // creation still completes.
        try { Schedule.Disable(); } catch { }
    }
}
