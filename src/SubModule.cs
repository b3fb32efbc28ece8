/*
 * Registers the mod with the game. On load it writes a startup log line that names the log
 * directory, and for every mission it adds a DaggerLogic watching item ids that contain
 * "ricochet_". When the main hero belongs to a party, it also makes sure the hero has a
 * "ricochet_dagger": it checks five battle equipment slots, then the party roster, and adds one to
 * the roster if neither holds it. GotIt carries the result between the check methods, so
 * checkWeapon resets it before they run.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace MagicDagger
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            // The third argument sets LogHelper's directory if no earlier call has, and the
            // trailing slash is needed because LogHelper appends the file name directly.
            LogHelper.WriteToFile("Reading Xml params dir:" + BasePath.Name + @"Modules/MagicDagger/Log/", "Magic Dagger start", BasePath.Name + @"Modules/MagicDagger/Log/");
        }

        public override void OnMissionBehaviourInitialize(Mission mission)
        {
            mission.AddMissionBehaviour(new DaggerLogic("ricochet_"));
            // Outside a campaign, or with the hero in no party, there is no roster to grant to.
            if (Hero.MainHero != null && Hero.MainHero.PartyBelongedTo != null)
            {
                checkWeapon("ricochet_dagger");
            }
        }

        private void CheckRosterEquip(string ItemID)
        {

            foreach (ItemRosterElement itemRoster in Hero.MainHero.PartyBelongedTo.ItemRoster)
            {
                if (itemRoster.EquipmentElement.Item.StringId == ItemID)
                {
                    GotIt = true;
                    return;
                }

            }
        }

        private void CheckbattleEquip(string ItemID)
        {
            Equipment eqip = Hero.MainHero.BattleEquipment;
            // Checks EquipmentIndex values 0 to 4 and skips empty slots before reading Item.
            for (int i = 0; i < 5; i++)
            {
                EquipmentElement equipment = eqip.GetEquipmentFromSlot((EquipmentIndex)i);
                if (!equipment.IsEmpty && equipment.Item.StringId == ItemID)
                {
                    GotIt = true;
                    return;
                }
            }
        }
        private bool GotIt = false;
        private void checkWeapon(string ItemID)
        {
           
                GotIt = false;
                CheckbattleEquip(ItemID);
                // The roster is scanned only when the battle equipment lacks the item.
                if (!GotIt)  { CheckRosterEquip(ItemID); }
                if (!GotIt)
                {
                    ItemObject item = MyItems.GetItemObjectById(ItemID);
                    if (item != null)
                    {
                        // A single copy goes into the party's roster, not the hero's equipment.
                        Hero.MainHero.PartyBelongedTo.ItemRoster.Add(new ItemRosterElement(item, 1, null));
                        InformationManager.DisplayMessage(new InformationMessage(string.Format("Weapon added : {0}", item.Name)));
                    }
                }
        }
    }
}
