/*
 * Drives the module as the game host would, through the stubs, and checks the dagger's grant, its
 * kill and its chain of relaunches. The static constructor loads the module once into a fresh
 * temporary game folder. Each test then gets a new instance with its own Mission, which becomes
 * Mission.Current, with the module's logic added and a hero holding one dagger in Weapon0. Throw
 * and Hit stand in for the host's callbacks. Hero.MainHero, ItemObject.All and the agent counter
 * are static and shared across tests.
 */
using System;
using System.IO;
using System.Linq;
using MagicDagger;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Tests
{
    public class DaggerTests
    {
        /// <summary>
        /// Unique per run and ending in '/', since the log path is joined onto it without a
        /// separator.
        /// </summary>
        private static readonly string GameDir = Path.Combine(Path.GetTempPath(), "magicdagger-" + Guid.NewGuid().ToString("N")) + "/";
        private static readonly MBSubModuleBase Module;
        private static readonly ItemObject Dagger;

        private readonly Mission mission = new Mission();
        private readonly Team enemies = new Team();
        private readonly Agent hero;

        /// <summary>
        /// Runs once: a second Load would add every item to ItemObject.All again and make Single
        /// throw, as it also does if the item data holds no ricochet_dagger. BasePath goes first so
        /// the module logs under GameDir.
        /// </summary>
        static DaggerTests()
        {
            BasePath.Name = GameDir;
            Module = ModuleLoader.Load(AppContext.BaseDirectory);
            Dagger = ItemObject.All.Single(item => item.StringId == "ricochet_dagger");
        }

        public DaggerTests()
        {
            Hero.MainHero = new Hero();
            Module.OnMissionBehaviourInitialize(mission);
            hero = mission.SpawnAgent(new Team(), new Vec3(0f, 0f, 0f), true);
            // A stack of one, so the throw empties the slot; the ammo test below uses two for the
            // other case.
            hero.Equipment[EquipmentIndex.Weapon0] = new MissionWeapon(Dagger, 1);
        }

        private static string Log => File.ReadAllText(string.Format("{0}Modules/MagicDagger/Log/MW_{1:yyyy-MM-dd}.log", GameDir, DateTime.Now));

        /// <summary>
        /// All targets share one team, since the chain test expects relaunches to go to the
        /// victim's nearest teammate; the hero has a team of its own.
        /// </summary>
        private Agent Spawn(float x, float y) => mission.SpawnAgent(enemies, new Vec3(x, y, 0f), true);

        /// <summary>Reports a throw as the host does: the shot, then one taken off the stack.</summary>
        private void Throw(EquipmentIndex slot)
        {
            foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
            {
                behaviour.OnAgentShootMissile(hero, slot, new Vec3(0f, 0f, 1.6f), new Vec3(25f, 0f, 0f), Mat3.Identity, true, -1);
            }
            MissionWeapon weapon = hero.Equipment[slot];
            weapon.Ammo--;
            // The copy must be written back, as MissionWeapon is a struct.
            hero.Equipment[slot] = weapon;
        }

        private void Hit(Agent victim)
        {
            foreach (MissionBehaviour behaviour in mission.MissionBehaviours)
            {
                behaviour.OnMissileCollisionReaction(Mission.MissileCollisionReaction.Stick, hero, victim, -1);
            }
        }

        [Fact]
        public void ModuleLoadWritesTheStartLineToTheLog()
        {
            Assert.Contains("ON Magic Dagger start] : Reading Xml params dir:" + GameDir + "Modules/MagicDagger/Log/", Log);
        }

        [Fact]
        public void MissionStartAddsTheLogicAndGrantsTheDaggerFromTheItemData()
        {
            // The constructor already granted to the hero it set, so a fresh one is needed for a
            // grant to show.
            Hero.MainHero = new Hero();
            Mission next = new Mission();
            TextWriter output = Console.Out;
            StringWriter shown = new StringWriter();
            // Captures DisplayMessage, which the stub prints; finally restores the console even if
            // a call throws.
            Console.SetOut(shown);
            try
            {
                Module.OnMissionBehaviourInitialize(next);
                // Held in the roster now: the next mission grants nothing.
                Module.OnMissionBehaviourInitialize(new Mission());
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.IsType<DaggerLogic>(Assert.Single(next.MissionBehaviours));
            Assert.Same(Dagger, Assert.Single(Hero.MainHero.PartyBelongedTo.ItemRoster).EquipmentElement.Item);
            Assert.Equal("Weapon added : Ricochet Dagger" + Environment.NewLine, shown.ToString());

            // Outside a campaign, or with the hero in no party, the logic is still added.
            foreach (Hero mainHero in new[] { null, new Hero { PartyBelongedTo = null } })
            {
                Hero.MainHero = mainHero;
                Mission custom = new Mission();
                Module.OnMissionBehaviourInitialize(custom);
                Assert.IsType<DaggerLogic>(Assert.Single(custom.MissionBehaviours));
            }
        }

        [Fact]
        public void ADaggerInAWeaponSlotIsNotGranted()
        {
            Hero.MainHero = new Hero();
            // A dagger in the extra slot alone is enough to stop the grant.
            Hero.MainHero.BattleEquipment[EquipmentIndex.Weapon4] = new EquipmentElement(Dagger);
            Module.OnMissionBehaviourInitialize(new Mission());
            Assert.Empty(Hero.MainHero.PartyBelongedTo.ItemRoster);
        }

        [Fact]
        public void AThrownRicochetDaggerIsTrackedAndKillsTheVictim()
        {
            Agent victim = Spawn(3f, 0f);
            Throw(EquipmentIndex.Weapon0);
            Hit(victim);
            Assert.False(victim.IsActive());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OtherMissilesAreLeftToTheGame(bool relaunchedCopy)
        {
            // A relaunched copy carries gloss 2, as the chain test checks, so a dagger with gloss
            // 2 is expected to be left alone like any other item.
            MissionWeapon weapon = new MissionWeapon(relaunchedCopy ? Dagger : new ItemObject("throwing_knife", "Throwing Knife", 25, true, true), 1);
            if (relaunchedCopy)
            {
                weapon.SetRandomGlossMultiplier(2);
            }
            hero.Equipment[EquipmentIndex.Weapon1] = weapon;
            Agent victim = Spawn(3f, 0f);
            Throw(EquipmentIndex.Weapon1);
            Hit(victim);
            Assert.True(victim.IsActive());
        }

        [Fact]
        public void AThrowErrorIsLoggedNotThrown()
        {
            // Weapon2 is empty, its usage item null; the error must reach the log instead of
            // escaping.
            Throw(EquipmentIndex.Weapon2);
            Assert.Contains("ON OnAgentShootMissile error] : ", Log);
        }

        [Fact]
        public void TheChainRelaunchesAtTheNearestActiveTeammateUntilNoneIsWithinRange()
        {
            // Distances from first: near 3.16, far 6, outOfRange 18, so near is chosen; from near,
            // far is 3.16 away; from far, outOfRange is 12 away and the chain stops, which puts
            // the range between 3.16 and 12.
            Agent first = Spawn(3f, 0f), far = Spawn(9f, 0f), near = Spawn(6f, 1f), outOfRange = Spawn(21f, 0f);
            Throw(EquipmentIndex.Weapon0);
            Hit(first);
            Mission.Missile relaunched = Assert.Single(mission.Missiles);
            Assert.False(first.IsActive());
            Assert.Same(hero, relaunched.ShooterAgent);
            Assert.Equal(2f, relaunched.Weapon.GlossMultiplier);
            Assert.Equal(3f, relaunched.Position.x);
            Assert.True(relaunched.Position.z > 1.6f);
            Vec3 toNear = (near.Position - first.Position).NormalizedCopy();
            Vec3 along = new Vec3(relaunched.Direction.x, relaunched.Direction.y, 0f).NormalizedCopy();
            Assert.Equal(1f, Vec3.DotProduct(toNear, along), 3);
            Assert.Equal(1f, Vec3.DotProduct(relaunched.Orientation.f, relaunched.Direction), 3);

            Hit(near);
            Hit(far);
            Assert.False(near.IsActive() || far.IsActive());
            Assert.True(outOfRange.IsActive());
            Assert.Equal(2, mission.Missiles.Count);
            Assert.Equal(EquipmentIndex.Weapon4, hero.WieldedWeapon);
            Assert.Same(Dagger, hero.Equipment[EquipmentIndex.Weapon4].CurrentUsageItem.Item);
            Assert.Equal(1, hero.Equipment[EquipmentIndex.Weapon4].Ammo);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AHitOnAMountOrOnSceneryEndsTheChain(bool mount)
        {
            // The mount stands between first and next; both cases expect the same outcome: the
            // dagger is handed back, and next survives because the chain is over.
            Agent first = Spawn(3f, 0f), next = Spawn(6f, 0f);
            Throw(EquipmentIndex.Weapon0);
            Hit(first);
            Hit(mount ? mission.SpawnAgent(enemies, new Vec3(5f, 0f, 0f), false) : null);
            Assert.Equal(EquipmentIndex.Weapon4, hero.WieldedWeapon);
            Hit(next);
            Assert.True(next.IsActive());
        }

        [Fact]
        public void TheFifthHitEndsTheChainWhileThrowsAndHitsOnTheThrowerInBetweenCountNone()
        {
            // Six enemies 3 apart along x, each in range of the next; the second dagger and the
            // hit on the hero fall between the fourth and fifth hits.
            Agent[] line = Enumerable.Range(1, 6).Select(i => Spawn(3f * i, 0f)).ToArray();
            hero.Equipment[EquipmentIndex.Weapon1] = new MissionWeapon(Dagger, 1);
            Throw(EquipmentIndex.Weapon0);
            for (int i = 0; i < 4; i++)
            {
                Hit(line[i]);
            }
            Throw(EquipmentIndex.Weapon1);
            Hit(hero);
            Assert.NotEqual(EquipmentIndex.Weapon4, hero.WieldedWeapon);
            Hit(line[4]);
            Assert.True(hero.IsActive());
            Assert.False(line[4].IsActive());
            Assert.Equal(EquipmentIndex.Weapon4, hero.WieldedWeapon);
            Hit(line[5]);
            Assert.True(line[5].IsActive());
        }

        [Fact]
        public void TheDaggerIsNotHandedBackWhileTheSlotHoldsAmmo()
        {
            hero.Equipment[EquipmentIndex.Weapon0] = new MissionWeapon(Dagger, 2);
            Agent victim = Spawn(3f, 0f);
            Throw(EquipmentIndex.Weapon0);
            Hit(victim);
            Assert.False(victim.IsActive());
            // One dagger is left in Weapon0, so nothing is handed back to Weapon4.
            Assert.Null(hero.Equipment[EquipmentIndex.Weapon4].CurrentUsageItem);
        }

        [Fact]
        public void LookAtStraightUpGivesAUnitSideAxisPerpendicularToForward()
        {
            // The points differ only in z, so forward is vertical, the case where crossing with a
            // vertical vector gives zero; a unit side axis is expected anyway.
            Mat3 orientation = ((DaggerLogic)mission.MissionBehaviours[0]).lookAt(new Vec3(1f, 2f, 5f), new Vec3(1f, 2f, 1f));
            Assert.Equal(1f, orientation.s.Length, 3);
            Assert.Equal(0f, Vec3.DotProduct(orientation.s, orientation.f), 3);
        }
    }
}
