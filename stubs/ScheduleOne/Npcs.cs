// Stand-in for the game's NPCs: the NPC and its health, movement, behaviour and crime responses
// (a civilian's), the combat behaviour with its punch, and the player's own punching.
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Responses;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine.AI;
using EPursuitLevel = Il2CppScheduleOne.PlayerScripts.PlayerCrimeData.EPursuitLevel;

namespace Il2CppScheduleOne.NPCs
{
    public class NPC : MonoBehaviour
    {
        public string ID, FirstName, LastName;
        public NPCHealth Health;
        public NPCMovement Movement;
        public NPCBehaviour Behaviour;
        public NPCResponses Responses;
        public bool isVisible { get; private set; } = true;

        public string fullName => $"{FirstName} {LastName}".Trim();

        /// <summary>Shown or hidden: its renderers on or off.</summary>
        public void SetVisible(bool visible, bool network = false)
        {
            isVisible = visible;
            foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = visible;
        }

        // Down (knocked out or dead) the body goes limp: the rig's bodies loose, the agent off.
        internal void SetRagdoll(bool limp)
        {
            foreach (var rb in GetComponentsInChildren<Rigidbody>(true)) rb.isKinematic = !limp;
            if (Movement._agent != null) Movement._agent.enabled = !limp;
            if (limp) Behaviour.CombatBehaviour.Disable();
        }
    }

    public class NPCHealth : MonoBehaviour
    {
        public NPC _npc;
        private float _max = 100f;
        public float Health { get; private set; } = 100f;
        /// <summary>Lowering it lowers the health above it.</summary>
        public float MaxHealth { get => _max; set { _max = value; Health = Mathf.Min(Health, value); } }
        public bool IsKnockedOut { get; private set; }
        public bool IsDead { get; private set; }

        /// <summary>Negative damage heals; at 0 a lethal hit kills, any other knocks out.</summary>
        [MethodImpl(NoInlining)]
        public void TakeDamage(float damage, bool isLethal = true)
        {
            if (IsDead) return;
            Health = Mathf.Clamp(Health - damage, 0f, MaxHealth);
            if (Health > 0f) return;
            if (isLethal) Die();
            else if (!IsKnockedOut) { IsKnockedOut = true; _npc.SetRagdoll(true); StubWorld.Log($"{_npc.fullName} is knocked out."); }
        }

        [MethodImpl(NoInlining)]
        public void Die()
        {
            if (IsDead) return;
            IsDead = true;
            Health = 0f;
            _npc.SetRagdoll(true);
            StubWorld.Log($"{_npc.fullName} died.");
        }

        public void RestoreHealth() => Health = MaxHealth;

        /// <summary>Up again, at full health.</summary>
        public void Revive()
        {
            IsDead = IsKnockedOut = false;
            Health = MaxHealth;
            _npc.SetRagdoll(false);
        }

        /// <summary>The player hit this NPC: its responses answer it.</summary>
        [MethodImpl(NoInlining)]
        public void NotifyAttackedByPlayer(Player player)
        {
            _npc.Responses?.ImpactReceived(player);
        }
    }

    public class NPCMovement : MonoBehaviour
    {
        public const float WalkSpeed = 1.8f;
        public NavMeshAgent _agent;

        public void SetDestination(Vector3 position)
        {
            if (_agent == null) return;
            _agent.speed = WalkSpeed;
            _agent.isStopped = false;
            _agent.SetDestination(position);
        }

        // The agent walks straight at its destination (there is no nav mesh to path over).
        internal void Tick(float dt)
        {
            var a = _agent;
            if (a == null || !a.enabled || !a.hasPath || a.isStopped) return;
            var to = a.destination - transform.position;
            if (to.magnitude < 0.05f) return;
            transform.position = Vector3.MoveTowards(transform.position, a.destination, a.speed * dt);
            to.y = 0f;
            if (to.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(to);
        }
    }

    public class NPCBehaviour : MonoBehaviour
    {
        public CombatBehaviour CombatBehaviour;
    }
}

namespace Il2CppScheduleOne.NPCs.Responses
{
    /// <summary>What an NPC does about a crime it suffers or sees: most are reported to the police.</summary>
    public class NPCResponses : MonoBehaviour
    {
        public NPC _npc_k__BackingField;
        protected NPC npc => _npc_k__BackingField;
        private int _attacks;

        protected void Report(Player player, EPursuitLevel level, string what)
        {
            if (player == null || player.CrimeData == null) return;
            StubWorld.Log($"{npc.fullName} reports you to the police: {what}.");
            player.CrimeData.RecordCrime(level);
        }

        /// <summary>Hit by the player: the first blow, the ones after, or the one that killed.</summary>
        [MethodImpl(NoInlining)]
        public virtual void ImpactReceived(Player player)
        {
            if (npc.Health.IsDead) RespondToLethalAttack(player);
            else if (++_attacks == 1) RespondToFirstNonLethalAttack(player);
            else RespondToRepeatedNonLethalAttack(player);
        }

        [MethodImpl(NoInlining)] public virtual void NoticedPettyCrime(Player player) => Report(player, EPursuitLevel.Investigating, "petty crime");
        [MethodImpl(NoInlining)] public virtual void NoticedVandalism(Player player) => Report(player, EPursuitLevel.Investigating, "vandalism");
        [MethodImpl(NoInlining)] public virtual void SawPickpocketing(Player player) => Report(player, EPursuitLevel.Investigating, "pickpocketing");
        [MethodImpl(NoInlining)] public virtual void NoticePlayerBrandishingWeapon(Player player) => Report(player, EPursuitLevel.Arresting, "brandishing a weapon");
        [MethodImpl(NoInlining)] public virtual void NoticePlayerDischargingWeapon(Player player) => Report(player, EPursuitLevel.NonLethal, "discharging a weapon");
        [MethodImpl(NoInlining)] public virtual void NoticedDrugDeal(Player player) => Report(player, EPursuitLevel.Arresting, "a drug deal");
        [MethodImpl(NoInlining)] public virtual void NoticedViolatingCurfew(Player player) => Report(player, EPursuitLevel.Investigating, "out after curfew");
        [MethodImpl(NoInlining)] public virtual void NoticedWantedPlayer(Player player) => Report(player, EPursuitLevel.Arresting, "a wanted person");
        [MethodImpl(NoInlining)] public virtual void NoticedSuspiciousPlayer(Player player) => Report(player, EPursuitLevel.Investigating, "acting suspiciously");
        [MethodImpl(NoInlining)] public virtual void AimedAtByPlayer(Player player) => RespondToAimedAt(player);

        // What each kind of NPC does about it; the base does nothing.
        public virtual void RespondToFirstNonLethalAttack(Player player) { }
        public virtual void RespondToRepeatedNonLethalAttack(Player player) { }
        public virtual void RespondToLethalAttack(Player player) { }
        public virtual void RespondToLethalOrRepeatedAttack(Player player) { }
        public virtual void RespondToAnnoyingImpact(Player player) { }
        public virtual void RespondToAimedAt(Player player) { }
        public virtual void GunshotHeard(Player player) { }
        public virtual void ExplosionHeard(Player player) { }
        public virtual void PlayerFailedPickpocket(Player player) { }
    }

    /// <summary>A passer-by: shouts, runs and calls the police.</summary>
    public class NPCResponses_Civilian : NPCResponses
    {
        [MethodImpl(NoInlining)] public override void RespondToFirstNonLethalAttack(Player player) { Say("Hey! What's your problem?"); ExecuteThreatResponse(player, EPursuitLevel.Investigating, "assault"); }
        [MethodImpl(NoInlining)] public override void RespondToRepeatedNonLethalAttack(Player player) => RespondToLethalOrRepeatedAttack(player);
        [MethodImpl(NoInlining)] public override void RespondToLethalOrRepeatedAttack(Player player) { Say("Help! Police!"); ExecuteThreatResponse(player, EPursuitLevel.NonLethal, "assault"); }
        [MethodImpl(NoInlining)] public override void RespondToLethalAttack(Player player) => ExecuteThreatResponse(player, EPursuitLevel.Lethal, "a killing");
        [MethodImpl(NoInlining)] public override void RespondToAnnoyingImpact(Player player) => Say("Watch it!");
        [MethodImpl(NoInlining)] public override void RespondToAimedAt(Player player) { Say("Don't shoot!"); ExecuteThreatResponse(player, EPursuitLevel.Arresting, "threatening with a weapon"); }
        [MethodImpl(NoInlining)] public override void GunshotHeard(Player player) => Say("Was that a gunshot?");
        [MethodImpl(NoInlining)] public override void ExplosionHeard(Player player) => Say("What was that?!");
        [MethodImpl(NoInlining)] public override void PlayerFailedPickpocket(Player player) { Say("Get your hands off me!"); ExecuteThreatResponse(player, EPursuitLevel.Investigating, "attempted pickpocketing"); }

        /// <summary>Runs from the player and calls the police.</summary>
        [MethodImpl(NoInlining)]
        public void ExecuteThreatResponse(Player player, EPursuitLevel level, string what)
        {
            if (player != null && npc.Health.Health > 0f)
            {
                var away = transform.position - player.transform.position; away.y = 0f;
                npc.Movement.SetDestination(transform.position + away.normalized * 8f);
            }
            Report(player, level, what);
        }

        private void Say(string line) => StubWorld.Log($"{npc.fullName}: \"{line}\"");
    }
}

namespace Il2CppScheduleOne.Combat
{
    /// <summary>A bare-handed swing: its damage, cooldown, reach and when it was last thrown.</summary>
    public class MeleeWeapon
    {
        public float Damage = 12f, CooldownDuration = 1f, AttackRange = 1.4f, LastUseTime = -100f;
    }

    /// <summary>An NPC going after a target: it closes in and swings when in reach and off cooldown.</summary>
    public class CombatBehaviour : MonoBehaviour
    {
        public const float RunSpeed = 6f;
        public MeleeWeapon VirtualPunchWeapon = new MeleeWeapon();
        public float GiveUpRange = 20f, DefaultSearchTime = 30f, DefaultMovementSpeed = 0.6f;
        public int GiveUpAfterSuccessfulHits = 3;
        public bool Active { get; private set; }
        public bool Enabled { get; private set; }
        private GameObject _target;
        private int _hits;
        private float _lostFor;

        public void SetTarget(GameObject target)
        {
            _target = target;
            _hits = 0;
            _lostFor = 0f;
            Active = Enabled = target != null;
        }

        public void Disable()
        {
            Active = Enabled = false;
            _target = null;
            var agent = GetComponent<NPC>()?.Movement?._agent;
            if (agent != null) agent.isStopped = true;
        }

        internal void Tick(float dt)
        {
            if (!Active) return;
            var npc = GetComponent<NPC>();
            if (_target == null || !_target.activeInHierarchy || npc.Health.IsKnockedOut || npc.Health.IsDead) { Disable(); return; }
            var to = _target.transform.position - transform.position;
            // Out of range for longer than the search time, or hit enough, and it gives up.
            _lostFor = to.magnitude > GiveUpRange ? _lostFor + dt : 0f;
            if (_lostFor > DefaultSearchTime) { Disable(); return; }
            var agent = npc.Movement._agent;
            if (to.magnitude > VirtualPunchWeapon.AttackRange)
            {
                if (agent != null && agent.enabled) { agent.isStopped = false; agent.speed = DefaultMovementSpeed * RunSpeed; agent.SetDestination(_target.transform.position); }
                return;
            }
            if (agent != null) agent.isStopped = true;
            to.y = 0f;
            if (to.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(to);
            var w = VirtualPunchWeapon;
            if (Time.time - w.LastUseTime < w.CooldownDuration) return;
            w.LastUseTime = Time.time;
            var player = _target.GetComponent<Player>();
            if (player != null) player.Health.TakeDamage(w.Damage, true, true);
            else _target.GetComponent<NPC>()?.Health.TakeDamage(w.Damage, false);
            if (++_hits >= GiveUpAfterSuccessfulHits) Disable();
        }
    }

    /// <summary>The player's fists: hold the left button to load a punch, let go to throw it at the
    /// NPC in front.</summary>
    public class PunchController : MonoBehaviour
    {
        public const float Reach = 1.6f, FullCharge = 1f;
        public float MinPunchDamage = 20f, MaxPunchDamage = 60f;
        public bool PunchingEnabled { get; private set; } = true;
        private float _charge = -1f;

        public void SetPunchingEnabled(bool enabled) { PunchingEnabled = enabled; if (!enabled) _charge = -1f; }

        internal void Tick(Player player, PlayerCamera cam, PlayerInventory inv, float dt)
        {
            bool free = PunchingEnabled && player.Health.IsAlive && !GameInput.IsTyping && !inv.isAnythingEquipped
                        && cam.ActiveUIElementCount == 0 && PlayerMovement.Instance.CanMove;
            if (!free) { _charge = -1f; return; }
            if (Input.GetMouseButtonDown(0)) _charge = 0f;
            if (_charge < 0f) return;
            if (Input.GetMouseButton(0)) { _charge += dt; return; }
            float damage = Mathf.Lerp(MinPunchDamage, MaxPunchDamage, Mathf.Clamp01(_charge / FullCharge));
            _charge = -1f;
            var npc = InFront(cam.transform);
            if (npc == null) { StubWorld.Log("Your punch hits nothing."); return; }
            StubWorld.Log($"You punch {npc.fullName} ({damage:0.#}).");
            npc.Health.TakeDamage(damage, false);
            npc.Health.NotifyAttackedByPlayer(player);
        }

        // The nearest standing NPC within reach and roughly ahead of the camera.
        private static NPC InFront(Transform eye)
        {
            NPC best = null;
            float bestDist = Reach;
            var feet = eye.position - new Vector3(0f, PlayerCamera.EyeHeight, 0f);
            var ahead = eye.forward; ahead.y = 0f;
            foreach (var npc in StubWorld.Npcs)
            {
                if (npc == null || !npc.isVisible || npc.Health.IsDead || npc.Health.IsKnockedOut) continue;
                var d = npc.transform.position - feet;
                if (Mathf.Abs(d.y) > 1.5f) continue;
                d.y = 0f;
                if (d.magnitude > bestDist || Vector3.Dot(ahead.normalized, d.normalized) < 0.5f) continue;
                best = npc;
                bestDist = d.magnitude;
            }
            return best;
        }
    }
}
