// Stands in for the game host's API (TaleWorlds.Core): the part that the module, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
    public class ItemObject
    {
        public static readonly List<ItemObject> All = new List<ItemObject>();

        public string StringId;
        public string Name;
        public WeaponComponentData PrimaryWeapon;

        public ItemObject(string stringId, string name, int missileSpeed, bool isRangedWeapon, bool isConsumable)
        {
            StringId = stringId;
            Name = name;
            PrimaryWeapon = new WeaponComponentData { Item = this, MissileSpeed = missileSpeed, IsRangedWeapon = isRangedWeapon, IsConsumable = isConsumable };
        }
    }

    public class WeaponComponentData
    {
        public ItemObject Item;
        public int MissileSpeed;
        public bool IsRangedWeapon;
        public bool IsConsumable;
    }

    public class ItemModifier
    {
    }

    /// <summary>
    /// The game's EquipmentIndex also holds armour and horse slots after Weapon4; this stub has
    /// only the five weapon slots.
    /// </summary>
    public enum EquipmentIndex
    {
        Weapon0,
        Weapon1,
        Weapon2,
        Weapon3,
        Weapon4
    }

    public struct EquipmentElement
    {
        public ItemObject Item;

        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public bool IsEmpty => Item == null;
    }

    /// <summary>A hero's weapon slots, Weapon0 to Weapon4.</summary>
    public class Equipment
    {
        private readonly EquipmentElement[] slots = new EquipmentElement[5];

        public EquipmentElement this[EquipmentIndex index]
        {
            get { return slots[(int)index]; }
            set { slots[(int)index] = value; }
        }

        public EquipmentElement GetEquipmentFromSlot(EquipmentIndex index) => this[index];
    }

    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement;
        public int Amount;

        public ItemRosterElement(ItemObject item, int amount, ItemModifier modifier)
        {
            EquipmentElement = new EquipmentElement(item);
            Amount = amount;
        }
    }

    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> elements = new List<ItemRosterElement>();

        public void Add(ItemRosterElement element) => elements.Add(element);

        public IEnumerator<ItemRosterElement> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum DamageTypes
    {
        Blunt
    }

    public class Monster
    {
        public sbyte HeadLookDirectionBoneIndex = 1;
    }

    public struct BlowWeaponRecord
    {
        public ItemObject Item;
        public int WeaponSlot;
        public int UsageIndex;

        public void FillWith(ItemObject item, int weaponSlot, int usageIndex)
        {
            Item = item;
            WeaponSlot = weaponSlot;
            UsageIndex = usageIndex;
        }
    }

    public struct Blow
    {
        public int OwnerId;
        public DamageTypes DamageType;
        public sbyte BoneIndex;
        public Vec3 Position;
        public float BaseMagnitude;
        public BlowWeaponRecord WeaponRecord;
        public int InflictedDamage;
        public Vec3 SwingDirection;
        public Vec3 Direction;
        public bool DamageCalculated;

        public Blow(int ownerId) : this()
        {
            OwnerId = ownerId;
        }
    }

    public struct AttackCollisionData
    {
    }

    public class InformationMessage
    {
        public string Information;

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public static class InformationManager
    {
        /// <summary>Shows the message: prints it.</summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}
