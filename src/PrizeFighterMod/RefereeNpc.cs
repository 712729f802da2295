/*
 * Defines the referee as a physical NPC with a fixed id, name, ringside spawn spot and look. On
 * creation it registers itself with Roster and turns its schedule off, so Roster alone places it.
 */
using UnityEngine;
using S1API.Entities;
using S1API.Entities.Schedule;

namespace PrizeFighterMod
{
    public sealed class RefereeNpc : NPC
    {
        public override bool IsPhysical => true;

        protected override void ConfigurePrefab(NPCPrefabBuilder builder)
        {
            // Slot 10: 10 % 6 = 4 and 10 / 6 = 1, giving x = -147.5 + 3.6 = -143.9 and z = 90.5,
            // one step beside the promoter's slot 11.
            Vector3 spawn = Roster.SpawnSpot(10);
            builder.WithIdentity(id: "pf_ref_lou", firstName: "Lou", lastName: "Parker")
                .WithSpawnPosition(spawn)
                .WithAppearanceDefaults(av =>
                {
                    av.Gender = 0f;
                    av.Height = 1.0f;
                    av.Weight = 0.45f;
                    av.SkinColor = new Color32(205, 165, 135, 255);
                    av.LeftEyeLidColor = av.SkinColor;
                    av.RightEyeLidColor = av.SkinColor;
                    av.HairPath = "Avatar/Hair/receding/Receding";
                    av.HairColor = new Color(0.62f, 0.60f, 0.58f);
                    av.WithFaceLayer("Avatar/Layers/Face/Face_Neutral", Color.black);
                    av.WithFaceLayer("Avatar/Layers/Face/FacialHair_Stubble", new Color(0.5f, 0.48f, 0.46f));
                    av.WithBodyLayer("Avatar/Layers/Top/Tucked T-Shirt", new Color(0.93f, 0.93f, 0.92f));
                    av.WithBodyLayer("Avatar/Layers/Bottom/Jeans", new Color(0.05f, 0.05f, 0.06f));
                    av.WithAccessoryLayer("Avatar/Accessories/Waist/Belt/Belt", new Color(0.05f, 0.05f, 0.05f));
                    av.WithAccessoryLayer("Avatar/Accessories/Feet/DressShoes/DressShoes", new Color(0.04f, 0.04f, 0.04f));
                })
                .WithSchedule(plan => { plan.WalkTo(spawn, 700, true, 1f, false, null, null); });
        }

        protected override void OnCreated()
        {
            base.OnCreated();
            // Passing true stores this NPC in Roster.Ref; the id set above must stay "pf_ref_lou"
            // because Roster.IsOurs and IsStaff compare against that literal.
            Roster.RegisterStaff(this, true);
            try { Schedule.Disable(); } catch { }
        }
    }
}
