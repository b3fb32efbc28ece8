// The start: does the game host's part, and no more, to load the module and play one throw.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Example
{
    public class Program
    {
        /// <summary>Usage: GAMEDIR AGENT..., each AGENT TEAM:X,Y, with :mount for a non-human.</summary>
        public static void Main(string[] args)
        {
            // Trimming then adding '/' gives one trailing slash, so "/g" and "/g/" both become
            // "/g/"; it is set before the load because the log path below is built from it.
            BasePath.Name = Path.GetFullPath(args[0]).TrimEnd('/') + "/";
            // The stub leaves MainHero null, and the first mission grants the dagger into this
            // hero's roster.
            Hero.MainHero = new Hero();
            MBSubModuleBase module = ModuleLoader.Load(AppContext.BaseDirectory);
            string log = string.Format("{0}Modules/MagicDagger/Log/MW_{1:yyyy-MM-dd}.log", BasePath.Name, DateTime.Now);
            Console.Write("Log file {0}:\n{1}", log, File.ReadAllText(log));

            Console.WriteLine("Mission 1 opens");
            // Per the tests, this grants the dagger into the roster; the loop then plays the
            // player equipping it, and with several entries the last one wins slot 0.
            module.OnMissionBehaviourInitialize(new Mission());
            foreach (ItemRosterElement element in Hero.MainHero.PartyBelongedTo.ItemRoster)
            {
                Hero.MainHero.BattleEquipment[EquipmentIndex.Weapon0] = element.EquipmentElement;
                Console.WriteLine("The hero equips {0} on slot 0", element.EquipmentElement.Item.Name);
            }

            Console.WriteLine("Mission 2 opens");
            Mission mission = new Mission();
            module.OnMissionBehaviourInitialize(mission);
            Dictionary<string, Team> teams = new Dictionary<string, Team> { { "0", new Team() } };
            // Spawned first, the hero is Agents[0], so the first AGENT argument becomes the
            // target, Agents[1].
            Agent hero = mission.SpawnAgent(teams["0"], new Vec3(0f, 0f, 0f), true);
            for (int i = 0; i < 5; i++)
            {
                EquipmentElement element = Hero.MainHero.BattleEquipment[(EquipmentIndex)i];
                if (!element.IsEmpty)
                {
                    hero.Equipment[(EquipmentIndex)i] = new MissionWeapon(element.Item, 1);
                }
            }
            for (int i = 1; i < args.Length; i++)
            {
                // Any third part, not only "mount", makes a non-human: "2:5,0:mount" spawns a
                // mount of team 2 at (5, 0, 0).
                string[] parts = args[i].Split(':');
                string[] xy = parts[1].Split(',');
                if (!teams.ContainsKey(parts[0]))
                {
                    teams[parts[0]] = new Team();
                }
                Agent agent = mission.SpawnAgent(teams[parts[0]], new Vec3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f), parts.Length < 3);
                Console.WriteLine("Agent {0} of team {1} at {2}{3}", agent.Index, parts[0], agent.Position, agent.IsHuman ? "" : ", a mount");
            }

            Agent target = mission.Agents[1];
            Vec3 from = hero.Position + new Vec3(0f, 0f, hero.GetEyeGlobalHeight());
            // Eye to eye: a hero at the origin and a human at (3, 0) give the direction (1, 0, 0).
            Vec3 direction = (target.Position + new Vec3(0f, 0f, target.GetEyeGlobalHeight()) - from).NormalizedCopy();
            MissionWeapon thrown = hero.Equipment[EquipmentIndex.Weapon0];
            float speed = thrown.CurrentUsageItem.MissileSpeed;
            Console.WriteLine("The hero throws {0} at agent {1}", thrown.CurrentUsageItem.Item.Name, target.Index);
            foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
            {
                // Behaviours hear of the shot before the ammo drops, the order the tests' Throw
                // also keeps; thrown is a struct copy, so the drop only reaches the slot once it
                // is written back.
                behaviour.OnAgentShootMissile(hero, EquipmentIndex.Weapon0, from, direction * speed, Mat3.Identity, true, -1);
            }
            mission.AddCustomMissile(hero, thrown, from, direction, Mat3.Identity, speed, speed, true, null, -1);
            thrown.Ammo--;
            hero.Equipment[EquipmentIndex.Weapon0] = thrown;

            // Each missile hits the first active agent within half a metre of its path, else the ground.
            while (mission.Missiles.Count > 0)
            {
                Mission.Missile missile = mission.Missiles[0];
                mission.Missiles.RemoveAt(0);
                Vec3 along = new Vec3(missile.Direction.x, missile.Direction.y, 0f).NormalizedCopy();
                Agent hit = null;
                float nearest = float.MaxValue;
                foreach (Agent agent in mission.Agents)
                {
                    Vec3 offset = agent.Position - missile.Position;
                    offset.z = 0f;
                    // along is a unit vector in the ground plane, so the cross product's length is
                    // the sideways distance: from (3, 0) along (1, 0), an agent at (6, 0.4) is 3
                    // ahead and 0.4 aside and is hit; ahead > 0 skips the agent at the launch
                    // point.
                    float ahead = Vec3.DotProduct(offset, along);
                    if (agent.IsActive() && ahead > 0f && ahead < nearest && Vec3.CrossProduct(along, offset).Length <= 0.5f)
                    {
                        nearest = ahead;
                        hit = agent;
                    }
                }
                Console.WriteLine("Missile from {0} along {1} hits {2}", missile.Position, missile.Direction, hit == null ? "the ground" : "agent " + hit.Index);
                foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
                {
                    // A null agent stands for the ground.
                    behaviour.OnMissileCollisionReaction(Mission.MissileCollisionReaction.Stick, missile.ShooterAgent, hit, -1);
                }
                if (hit != null && !hit.IsActive())
                {
                    Console.WriteLine("Agent {0} is killed", hit.Index);
                }
                // One missile flies at a time, so a queued one was added by this hit.
                if (mission.Missiles.Count > 0)
                {
                    Console.WriteLine("The dagger is relaunched");
                }
            }

            for (int i = 0; i < 5; i++)
            {
                MissionWeapon weapon = hero.Equipment[(EquipmentIndex)i];
                // Per the tests, a finished chain leaves the dagger in Weapon4, wielded.
                Console.WriteLine("Hero slot {0}: {1}{2}", i, weapon.CurrentUsageItem == null ? "empty" : weapon.CurrentUsageItem.Item.StringId + " x" + weapon.Ammo, hero.WieldedWeapon == (EquipmentIndex)i ? " (wielded)" : "");
            }
        }
    }
}
