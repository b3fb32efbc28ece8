/*
 * Picks an item whose StringId equals the given id, by a random choice weighted 1 for matches and
 * 0 otherwise.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace MagicDagger
{
    public class MyItems
    {
        public static ItemObject GetItemObjectById(String stringID)
        {

            return ItemObject.All.GetRandomElement(a => a.StringId == stringID ? 1f : 0f);
        }
    }
}
