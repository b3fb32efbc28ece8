/*
 * Turns a thrown dagger into a chain of kills. OnAgentShootMissile records a throw whose ammo id
 * contains the configured id and whose gloss multiplier is 1 in the static Shoot map, keyed by
 * shooter index, after ShotDagger sets gloss 2 and a budget of five hits. Each collision of that
 * shooter's missile kills a struck human through a synthetic blow. While budget remains,
 * RicochetDagger spawns a new missile from the victim toward the victim's nearest active teammate.
 * When the chain ends, the entry is removed and, if the shooter's slot is out of ammo, the dagger
 * is handed back with gloss 1.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace MagicDagger
{
    /// <summary>
    /// Chain state lives in the static Shoot map rather than in the instance, so it is shared by
    /// all DaggerLogic objects and keyed only by agent index, with at most one open chain per
    /// shooter index.
    /// </summary>
    class DaggerLogic : MissionLogic
    {

        public DaggerLogic(string DaggerID)
        {
            _daggerId = DaggerID;
        }

        //####################   other methods   ######################
        public Mat3 lookAt(in Vec3 target, in Vec3 eye)
        {
            // Small nudge added to the forward vector's x when it is parallel to Up and the cross
            // product collapses.
            const float Nudge = 0.0001f;

            // Builds an orientation whose rows are side (Vn), forward (E) and up (Dt), with each
            // row's w set to minus its dot product with eye, as in a view matrix. Example: eye
            // (0,0,0) and target (0,1,0) give E (0,1,0), Vn = E×Up = (1,0,0) and Dt = Vn×E =
            // (0,0,1), the identity rotation with zero w terms.
            Vec3 Dt, Vn;
            Vec3 E = (target - eye).NormalizedCopy();
            if (E.Length == 0) E.z = 1; // if eye=target
            Vn = Vec3.CrossProduct(E, Vec3.Up).NormalizedCopy();//To the east
            if (Vn.Length == 0)
            {
                // Example: a target straight above gives E (0,0,1) and a zero cross product; after
                // the nudge E is (0.0001,0,1) and the normalised cross becomes (0,-1,0).
                E.x += Nudge;
                Vn = Vec3.CrossProduct(E, Vec3.Up).NormalizedCopy();//To the east everytime
            }
            // Vn is a unit vector perpendicular to E, so this cross product is unit length up to
            // the tiny nudge and is not normalised again.
            Dt = Vec3.CrossProduct(Vn, E);
            Vn.w = -Vec3.DotProduct(Vn, eye);
            E.w = -Vec3.DotProduct(E, eye);
            Dt.w = -Vec3.DotProduct(Dt, eye);
            return new Mat3(Vn, E, Dt);
        }

        private void RicochetDagger(DaggerStack missile, Agent cible, float distance)
        {
            // Both offsets use the new target's eye height. The start, already moved to the
            // victim's position by the caller, is raised by 1.12 of it and the aim point by 0.88,
            // so on level ground the dagger slopes slightly down. Example: eye height 1.6 puts the
            // start at +1.792 and the aim at +1.408.
            float Height = cible.GetEyeGlobalHeight();
            missile.pos.z += Height * 1.12f;
            Vec3 pos2 = cible.Position;
            pos2.z += Height * 0.88f;
            Vec3 Direction = pos2 - missile.pos;
            Direction.Normalize();

            // missile is the live Shoot entry, so these changes persist and the next collision of
            // this chain starts from them.
            missile.dir = Direction;
            missile.ori = lookAt(pos2, missile.pos);

            // Respawns with the first throw's ammo, speeds, rigid-body flag and forced missile
            // index; the shooter stays the original agent, whose index is what collisions look up
            // in Shoot.
            Mission.Current.AddCustomMissile(missile.agt, 
                                             missile.ammo,
                                             missile.pos,
                                             missile.dir,
                                             missile.ori,
                                             missile.bspeed,
                                             missile.speed,
                                             missile.Rigd,
                                             null,
                                             missile.idx);


        }
        //####################   npc shot   ######################

        private void ShotDagger(MissionWeapon _ammoWeapon,
                                Agent shooterAgent,
                                EquipmentIndex weaponIndex,
                                Vec3 position,
                                Vec3 velocity,
                                Mat3 orientation,
                                bool hasRigidBody,
                                int forcedMissileIndex,
                                EquipmentIndex slot)
        {
            // Gloss 2 marks the recorded ammo as part of a chain; OnAgentShootMissile starts a
            // chain only for gloss 1, and the dagger handed back at the end is reset to 1.
            _ammoWeapon.SetRandomGlossMultiplier(2);
            Vec3 Direction = velocity;
            // Normalize makes Direction a unit vector and returns the length, so velocity (0,30,0)
            // gives direction (0,1,0) and speed 30.
            float speed = Direction.Normalize();

            // Ricochet 5 is the hit budget: each collision subtracts one and a new throw follows
            // only while it stays above zero, so one throw kills at most five humans with four
            // ricochets. slot receives weaponIndex, the slot checked for ammo when the chain ends.
            DaggerStack missile = new DaggerStack { agt = shooterAgent,
                                 ammo = _ammoWeapon,
                                 pos = position,
                                 dir = Direction,
                                 ori = orientation,
                                 bspeed = _ammoWeapon.CurrentUsageItem.MissileSpeed,
                                 speed = speed,
                                 Rigd = hasRigidBody,
                                 obj = null,
                                 idx = forcedMissileIndex,
                                 Ricochet = 5,
                                 slot = slot};

            //###### adding this missile to the dictionary with shooter as key
            Shoot.Add(shooterAgent.Index, missile);
        }
        //################## we don't care missile type with ammo ID

        public override void OnAgentShootMissile(Agent shooterAgent,
                                                 EquipmentIndex weaponIndex,
                                                 Vec3 position,
                                                 Vec3 velocity,
                                                 Mat3 orientation,
                                                 bool hasRigidBody,
                                                 int forcedMissileIndex)
        {
            try
            {
                if (shooterAgent == null) return;
                if (Mission.Current.Missiles == null) return;
               
                // A consumable ranged item in the slot, such as a thrown weapon, is its own ammo;
                // otherwise the slot's AmmoWeapon is taken.
                MissionWeapon SveAmmo = (shooterAgent.Equipment[weaponIndex].CurrentUsageItem.IsRangedWeapon 
                                      && shooterAgent.Equipment[weaponIndex].CurrentUsageItem.IsConsumable) 
                                      ?    shooterAgent.Equipment[weaponIndex] : shooterAgent.Equipment[weaponIndex].AmmoWeapon;
                // A substring match, so with "ricochet_" every item whose id contains it
                // qualifies; gloss 1 limits this to daggers not already in a chain.
                if (SveAmmo.CurrentUsageItem.Item.StringId.Contains(_daggerId)
                                                && SveAmmo.GlossMultiplier == 1)
                {
                    // While a chain is open, further throws by the same shooter are not recorded,
                    // which also keeps Dictionary.Add from meeting a duplicate key.
                    if (!Shoot.ContainsKey(shooterAgent.Index))
                    {
                        ShotDagger(SveAmmo,
                                shooterAgent,
                                weaponIndex,
                                position,
                                velocity,
                                orientation,
                                hasRigidBody,
                                forcedMissileIndex,
                                weaponIndex);
                    }
                }
                
            }
            catch (Exception e)
            {
                // Only the message is logged; the exception is swallowed so the mission goes on.
                LogHelper.WriteToFile(e.Message, "OnAgentShootMissile error");
            }
        }




        //################## missil collision with dammage for important nt the ideal
        public override void OnMissileCollisionReaction(
                                        Mission.MissileCollisionReaction collisionReaction,
                                        Agent attackerAgent,
                                        Agent attachedAgent,
                                        sbyte attachedBoneIndex)
        {
           
          try
            {
                // Hits with no attacker and self-hits return before the budget is touched.
                if (attackerAgent == null || attachedAgent == attackerAgent) return;

                int shooterIndex = attackerAgent.Index;
                DaggerStack missile;

                // The entry is found by shooter index alone, so any missile collision reported for
                // that shooter advances the chain.
                if (Shoot.TryGetValue(shooterIndex, out missile))
                {
                    // Counted first: a hit on a human spends one, and any other hit ends the chain
                    // below.
                    missile.Ricochet--;
                    if (attachedAgent != null && attachedAgent.IsHuman)
                    {
                        // The victim's position becomes the next launch point, which
                        // RicochetDagger then raises.
                        missile.pos = attachedAgent.Position;

                        Agent SecondCible = null;
                        // 999 stands for no candidate yet and exceeds the 11-unit search radius.
                        float distanceMin = 999f;

                        // Searches around the victim on the ground plane, among the victim's own
                        // team, so the chain stays within that team; the victim is excluded by
                        // index and inactive agents are skipped.
                        foreach (Agent agent in Mission.Current.GetNearbyAllyAgents(attachedAgent.Position.AsVec2, 11f, attachedAgent.Team))
                        {
                            if (agent.IsActive() && agent.Index != attachedAgent.Index)
                            {
                                float distanceEntreCibles = agent.Position.Distance(attachedAgent.Position);
                                if (distanceMin > distanceEntreCibles)
                                {
                                    distanceMin = distanceEntreCibles;
                                    SecondCible = agent;
                                }
                            }
                        }
                        // Victim is killed, the blow credited to the thrower
                        KillAgentCheat(attackerAgent, attachedAgent);

                        // Example: the first hit leaves Ricochet at 4 and ricochets, while the
                        // fifth leaves 0 and ends the chain.
                        if (SecondCible != null && missile.Ricochet > 0)
                        {
                            RicochetDagger(missile, SecondCible, distanceMin);
                        }
                        else
                        {
                            // With no teammate nearby, or no ricochet left, the chain ends at this victim.
                            missile.Ricochet = 0;
                        }
                    }
                    else
                    {
                        // Hitting anything but a human ends the chain at once.
                        missile.Ricochet = 0;
                    }
                    // Both end paths land here. The dagger is handed back only when the recorded
                    // slot's ammo count is zero, and the entry is removed so the shooter's next
                    // gloss-1 throw can open a new chain.
                    if (missile.Ricochet < 1)
                    {
                        if (attackerAgent.Equipment[missile.slot].Ammo == 0)
                        {
                            // The shooter's own dagger, with the gloss of 1 that it was thrown with.
                            sve_Ammo = missile.ammo;
                            sve_Ammo.SetRandomGlossMultiplier(1);
                            attackerAgent.EquipWeaponToExtraSlotAndWield(ref sve_Ammo);
                        }
                        Shoot.Remove(shooterIndex);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteToFile(e.Message, "OnMissileCollisionReaction error");
            }
        }



        public override void OnRegisterBlow(Agent attacker, Agent victim, GameEntity realHitEntity, Blow b, ref AttackCollisionData collisionData)
        {
            base.OnRegisterBlow(attacker, victim, realHitEntity, b, ref collisionData);
        }


        //################## called by the collision method to kill the victim
        public void KillAgentCheat(Agent atk, Agent agent)
        {
            // Blows are registered only when this is not a network client or replay.
            if (!GameNetwork.IsClientOrReplay)
            {
                // With no attacker, the blow is credited to the victim itself.
                Blow blow = new Blow((atk != null) ? atk.Index : agent.Index);
                blow.DamageType = DamageTypes.Blunt;
                blow.BoneIndex = agent.Monster.HeadLookDirectionBoneIndex;
                blow.Position = agent.Position;
                blow.Position.z += agent.GetEyeGlobalHeight();
                // Base magnitude and inflicted damage are both 2000, and the blow is marked as
                // already calculated before RegisterBlow.
                blow.BaseMagnitude = 2000f;
                blow.WeaponRecord.FillWith(null, -1, -1);
                blow.InflictedDamage = 2000;
                Vec3 v = new Vec3(1f, 0f, 0f, -1f);
                // The agent's local +x axis, turned into world space by its rotation, becomes both
                // the swing and the blow direction.
                blow.SwingDirection = agent.Frame.rotation.TransformToParent(v);
                blow.SwingDirection.Normalize();
                blow.Direction = blow.SwingDirection;
                blow.DamageCalculated = true;
                agent.RegisterBlow(blow);
            }
        }



        /// <summary>
        /// A mutable record of one chain: the AddCustomMissile arguments of the last throw, the
        /// remaining hit budget and the slot to check for ammo. It is a class, so the instance held
        /// in Shoot is updated in place.
        /// </summary>
        public class DaggerStack
        {
            public Agent agt;
            public MissionWeapon ammo;
            public Vec3 pos;
            public Vec3 dir;
            public Mat3 ori;
            public float bspeed;
            public float speed;
            public bool Rigd;
            public object obj;
            public int idx;
            public int Ricochet;
            public EquipmentIndex slot;
        }


        //###### Datas variables
        private static Dictionary<int, DaggerStack> Shoot = new Dictionary<int, DaggerStack>();

        /// <summary>
        /// Static and set from the constructor, so the id from the most recently created
        /// DaggerLogic applies to all instances.
        /// </summary>
        private static string _daggerId;
        
        /// <summary>
        /// The dagger handed back at a chain's end: that shooter's own dagger, with gloss 1.
        /// </summary>
        private MissionWeapon sve_Ammo = new MissionWeapon();

        //####################   others overrides  ######################
        private IDictionary<int, Mission.Missile> missile = new Dictionary<int, Mission.Missile>();



    }
}
