// Stands in for the game host's API (TaleWorlds.MountAndBlade): the part that the module, the example and the tests call.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A stack of one weapon item; a struct, so each read is a copy.</summary>
    public struct MissionWeapon
    {
        public WeaponComponentData CurrentUsageItem;
        /// <summary>The stack's amount.</summary>
        public short Ammo;

        public MissionWeapon(ItemObject item, short amount) : this()
        {
            CurrentUsageItem = item.PrimaryWeapon;
            Ammo = amount;
            GlossMultiplier = 1f;
        }

        public float GlossMultiplier { get; private set; }

        /// <summary>The ammo loaded in a launcher; this stand-in has no launchers, so there is none.</summary>
        public MissionWeapon AmmoWeapon => default(MissionWeapon);

        /// <summary>
        /// This stub stores the argument itself as the multiplier; the game takes it as a seed for
        /// a random one.
        /// </summary>
        public void SetRandomGlossMultiplier(int multiplier) => GlossMultiplier = multiplier;
    }

    /// <summary>An agent's weapon slots, Weapon0 to Weapon4; Weapon4 is the extra slot.</summary>
    public class MissionEquipment
    {
        private readonly MissionWeapon[] slots = new MissionWeapon[5];

        public MissionWeapon this[EquipmentIndex index]
        {
            get { return slots[(int)index]; }
            set { slots[(int)index] = value; }
        }
    }

    public class Team
    {
    }

    public class Agent
    {
        private static int nextIndex;

        /// <summary>
        /// Numbered by one static counter, so indices run on across missions, unlike the game,
        /// which numbers agents per mission.
        /// </summary>
        public readonly int Index = nextIndex++;
        public Team Team;
        public Vec3 Position;
        public bool IsHuman;
        public float Health = 100f;
        public float EyeHeight;
        public Monster Monster = new Monster();
        public MatrixFrame Frame = new MatrixFrame { rotation = Mat3.Identity };
        public MissionEquipment Equipment = new MissionEquipment();
        public EquipmentIndex WieldedWeapon;

        public Agent(Team team, Vec3 position, bool isHuman)
        {
            Team = team;
            Position = position;
            IsHuman = isHuman;
            EyeHeight = isHuman ? 1.6f : 1.3f;
        }

        public bool IsActive() => Health > 0f;

        /// <summary>Height of the eyes above the agent's position.</summary>
        public float GetEyeGlobalHeight() => EyeHeight;

        /// <summary>
        /// Only lowers Health, floored at zero; the game's version also handles the agent's death.
        /// </summary>
        public void RegisterBlow(Blow blow) => Health = System.Math.Max(0f, Health - blow.InflictedDamage);

        public void EquipWeaponToExtraSlotAndWield(ref MissionWeapon weapon)
        {
            Equipment[EquipmentIndex.Weapon4] = weapon;
            WieldedWeapon = EquipmentIndex.Weapon4;
        }
    }

    public static class GameNetwork
    {
        /// <summary>Single player: never a client or a replay.</summary>
        public static bool IsClientOrReplay => false;
    }

    public abstract class MissionBehaviour
    {
        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
        }

        public virtual void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent, Agent attachedAgent, sbyte attachedBoneIndex)
        {
        }

        public virtual void OnRegisterBlow(Agent attacker, Agent victim, GameEntity realHitEntity, Blow b, ref AttackCollisionData collisionData)
        {
        }
    }

    public abstract class MissionLogic : MissionBehaviour
    {
    }

    public class Mission
    {
        public enum MissileCollisionReaction
        {
            Stick
        }

        public class Missile
        {
            public Agent ShooterAgent;
            public MissionWeapon Weapon;
            public Vec3 Position;
            public Vec3 Direction;
            public Mat3 Orientation;
            public float BaseSpeed;
            public float Speed;
            public bool HasRigidBody;
            public int Index;
        }

        public static Mission Current;

        public readonly List<MissionBehaviour> MissionBehaviours = new List<MissionBehaviour>();
        public readonly List<Missile> Missiles = new List<Missile>();
        public readonly List<Agent> Agents = new List<Agent>();

        /// <summary>Opens the mission: it becomes the current one.</summary>
        public Mission()
        {
            Current = this;
        }

        public void AddMissionBehaviour(MissionBehaviour behaviour) => MissionBehaviours.Add(behaviour);

        public Agent SpawnAgent(Team team, Vec3 position, bool isHuman)
        {
            Agent agent = new Agent(team, position, isHuman);
            Agents.Add(agent);
            return agent;
        }

        /// <summary>
        /// Only queues the missile: no engine flies it or reports its collision, so callers do that
        /// themselves.
        /// </summary>
        public void AddCustomMissile(Agent shooterAgent, MissionWeapon missileWeapon, Vec3 position, Vec3 direction, Mat3 orientation, float baseSpeed, float speed, bool addRigidBody, GameEntity missionObjectToIgnore, int forcedMissileIndex)
        {
            Missiles.Add(new Missile { ShooterAgent = shooterAgent, Weapon = missileWeapon, Position = position, Direction = direction, Orientation = orientation, BaseSpeed = baseSpeed, Speed = speed, HasRigidBody = addRigidBody, Index = forcedMissileIndex });
        }

        /// <summary>The team's agents within the radius in 2D, active or not.</summary>
        public IEnumerable<Agent> GetNearbyAllyAgents(Vec2 center, float radius, Team team)
        {
            List<Agent> near = new List<Agent>();
            foreach (Agent agent in Agents)
            {
                float dx = agent.Position.x - center.x, dy = agent.Position.y - center.y;
                if (agent.Team == team && dx * dx + dy * dy <= radius * radius)
                {
                    near.Add(agent);
                }
            }
            return near;
        }
    }

    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()
        {
        }

        public virtual void OnMissionBehaviourInitialize(Mission mission)
        {
        }

        /// <summary>The host's call at module load.</summary>
        internal void Load() => OnSubModuleLoad();
    }
}
