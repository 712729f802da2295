// Stand-in for S1API's NPCs: when the game scene loads, every physical NPC class in the loaded
// assemblies is made, configured through the prefab builder (identity, spawn spot, appearance,
// schedule), spawned as the game's NPC and told it was created.
using System.Reflection;
using Il2CppScheduleOne;
using S1API.Entities.Interfaces;
using S1API.Entities.Schedule;
using NativeNpc = Il2CppScheduleOne.NPCs.NPC;

namespace S1API.Entities.Interfaces
{
    /// <summary>Something in the world: its object, position and scale.</summary>
    public interface IEntity
    {
        GameObject gameObject { get; }
        Vector3 Position { get; set; }
        float Scale { get; set; }
    }
}

namespace S1API.Entities
{
    public abstract class NPC : IEntity
    {
        internal NativeNpc S1NPC;

        /// <summary>Whether it has a body in the world; only those are spawned.</summary>
        public virtual bool IsPhysical => false;
        public GameObject gameObject => S1NPC != null ? S1NPC.gameObject : null;
        public Vector3 Position { get => gameObject.transform.position; set => gameObject.transform.position = value; }
        public float Scale { get => gameObject.transform.localScale.x; set => gameObject.transform.localScale = Vector3.one * value; }
        public bool IsConscious => !S1NPC.Health.IsKnockedOut && !S1NPC.Health.IsDead;
        public float MaxHealth { get => S1NPC.Health.MaxHealth; set => S1NPC.Health.MaxHealth = value; }
        public NPCSchedule Schedule { get; private set; }
        public NPCMovementControl Movement { get; private set; }
        public NPCCombat CombatBehaviour { get; private set; }

        public void Revive() => S1NPC.Health.Revive();
        protected virtual void ConfigurePrefab(NPCPrefabBuilder builder) { }
        protected virtual void OnCreated() { }

        // Called by the game stand-in once it has built the game scene.
        internal static void SpawnAll()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.IsAbstract || !typeof(NPC).IsAssignableFrom(t)) continue;
                    try { Spawn((NPC)Activator.CreateInstance(t, true)); }
                    catch (Exception e) { Console.Out.WriteLine($"[S1API] NPC {t.Name} couldn't be created: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}"); }
                }
            }
        }

        private static void Spawn(NPC npc)
        {
            if (!npc.IsPhysical) return;
            var b = new NPCPrefabBuilder();
            npc.ConfigurePrefab(b);
            npc.S1NPC = StubWorld.SpawnNpc(b.Id ?? npc.GetType().Name, b.FirstName, b.LastName, b.SpawnPosition);
            if (b.Appearance.Height > 0f) npc.gameObject.transform.localScale = Vector3.one * b.Appearance.Height;
            npc.Schedule = new NPCSchedule(npc.S1NPC, b.Plan);
            npc.Movement = new NPCMovementControl(npc.S1NPC);
            npc.CombatBehaviour = new NPCCombat(npc.S1NPC);
            npc.OnCreated();
            if (npc.Schedule.Enabled) npc.Schedule.Enable();
        }
    }

    public sealed class NPCMovementControl
    {
        private readonly NativeNpc _npc;
        internal NPCMovementControl(NativeNpc npc) { _npc = npc; }
        public void SetDestination(Vector3 position) => _npc.Movement.SetDestination(position);
    }

    public sealed class NPCCombat
    {
        private readonly NativeNpc _npc;
        internal NPCCombat(NativeNpc npc) { _npc = npc; }
        /// <summary>Goes after the target and punches it.</summary>
        public void SetAndAttackTarget(IEntity target) => _npc.Behaviour.CombatBehaviour.SetTarget(target?.gameObject);
    }

    public sealed class NPCPrefabBuilder
    {
        internal string Id, FirstName, LastName;
        internal Vector3 SpawnPosition;
        internal readonly NPCAppearanceBuilder Appearance = new NPCAppearanceBuilder();
        internal readonly SchedulePlanBuilder Plan = new SchedulePlanBuilder();

        public NPCPrefabBuilder WithIdentity(string id, string firstName, string lastName)
        { (Id, FirstName, LastName) = (id, firstName, lastName); return this; }
        public NPCPrefabBuilder WithSpawnPosition(Vector3 position) { SpawnPosition = position; return this; }
        public NPCPrefabBuilder WithAppearanceDefaults(Action<NPCAppearanceBuilder> configure) { configure?.Invoke(Appearance); return this; }
        public NPCPrefabBuilder WithSchedule(Action<SchedulePlanBuilder> configure) { configure?.Invoke(Plan); return this; }
    }

    /// <summary>The look of an NPC. Nothing is drawn here; the height scales the body.</summary>
    public sealed class NPCAppearanceBuilder
    {
        public float Gender, Height = 1f, Weight = 0.5f;
        public Color SkinColor, LeftEyeLidColor, RightEyeLidColor, HairColor;
        public string HairPath;
        public readonly List<(string Path, Color Color)> Layers = new List<(string, Color)>();

        public NPCAppearanceBuilder WithFaceLayer(string path, Color color) { Layers.Add((path, color)); return this; }
        public NPCAppearanceBuilder WithBodyLayer(string path, Color color) { Layers.Add((path, color)); return this; }
        public NPCAppearanceBuilder WithAccessoryLayer(string path, Color color) { Layers.Add((path, color)); return this; }
    }
}

namespace S1API.Entities.Schedule
{
    public sealed class SchedulePlanBuilder
    {
        internal readonly List<(Vector3 Destination, int StartTime)> Walks = new List<(Vector3, int)>();

        /// <summary>Walk there from this time of day (700 is 7:00).</summary>
        public SchedulePlanBuilder WalkTo(Vector3 destination, int startTime, bool faceDestinationDirection = true, float within = 1f,
            bool warpIfSkipped = false, string name = null, string id = null)
        {
            // Only the destination and start time are kept; facing, within, warpIfSkipped, name
            // and id are ignored in this stub, though S1API uses them for the walk it schedules.
            Walks.Add((destination, startTime));
            return this;
        }
    }

    /// <summary>An NPC's day plan. With no game clock here, an enabled plan walks to its latest entry.</summary>
    public sealed class NPCSchedule
    {
        private readonly NativeNpc _npc;
        private readonly SchedulePlanBuilder _plan;
        public bool Enabled { get; private set; } = true;

        internal NPCSchedule(NativeNpc npc, SchedulePlanBuilder plan) { _npc = npc; _plan = plan; }

        public void Enable()
        {
            Enabled = true;
            if (_plan.Walks.Count > 0) _npc.Movement.SetDestination(_plan.Walks.MaxBy(w => w.StartTime).Destination);
        }

        public void Disable()
        {
            if (Enabled && _npc.Movement._agent != null) _npc.Movement._agent.isStopped = true;
            Enabled = false;
        }
    }
}
