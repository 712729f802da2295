/*
 * Defines a physical NPC with a fixed id, name, ringside spawn spot, look and one-step schedule.
 * On creation it registers itself with Roster as the promoter and switches that schedule off, so
 * from then on Roster decides where it stands.
 */
using UnityEngine;
using S1API.Entities;
using S1API.Entities.Schedule;

namespace PrizeFighterMod
{
    public sealed class PromoterNpc : NPC
    {
        public override bool IsPhysical => true;

        protected override void ConfigurePrefab(NPCPrefabBuilder builder)
        {
            // Slot 11 of Roster.SpawnSpot: 11 % 6 = 5 and 11 / 6 = 1, so x = -147.5 + 4.5 = -143.0
            // and z = 89.6 + 0.9 = 90.5, beside the referee's slot 10.
            Vector3 spawn = Roster.SpawnSpot(11);
            // The id must stay "pf_promoter_sal" because Roster.IsOurs and IsStaff compare against
            // that literal.
            builder.WithIdentity(id: "pf_promoter_sal", firstName: "Sal", lastName: "Moretti")
                .WithSpawnPosition(spawn)
                .WithAppearanceDefaults(av =>
                {
                    av.Gender = 0f;
                    av.Height = 0.97f;
                    av.Weight = 0.8f;
                    av.SkinColor = new Color32(215, 175, 140, 255);
                    av.LeftEyeLidColor = av.SkinColor;
                    av.RightEyeLidColor = av.SkinColor;
                    av.HairPath = "Avatar/Hair/balding/Balding";
                    av.HairColor = new Color(0.20f, 0.17f, 0.15f);
                    av.WithFaceLayer("Avatar/Layers/Face/Face_SmugPout", Color.black);
                    av.WithFaceLayer("Avatar/Layers/Face/FacialHair_Goatee", new Color(0.2f, 0.17f, 0.15f));
                    av.WithBodyLayer("Avatar/Layers/Top/Buttonup", new Color(0.32f, 0.10f, 0.14f));
                    av.WithBodyLayer("Avatar/Layers/Bottom/Jeans", new Color(0.12f, 0.12f, 0.14f));
                    av.WithAccessoryLayer("Avatar/Accessories/Head/PorkpieHat/PorkpieHat", new Color(0.10f, 0.10f, 0.11f));
                    av.WithAccessoryLayer("Avatar/Accessories/Hands/Polex/Polex", new Color(0.85f, 0.7f, 0.3f));
                    av.WithAccessoryLayer("Avatar/Accessories/Feet/DressShoes/DressShoes", new Color(0.25f, 0.13f, 0.06f));
                })
                .WithSchedule(plan =>
                {
                    plan.WalkTo(spawn, 700, true, 1f, false, null, null);
                });
        }

        protected override void OnCreated()
        {
            base.OnCreated();
            // Passing false stores this NPC in Roster.Promoter rather than Roster.Ref; any
            // exception from disabling the schedule afterwards is swallowed.
            Roster.RegisterStaff(this, false);
            try { Schedule.Disable(); } catch { }
        }
    }
}
