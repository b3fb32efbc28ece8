// Stands in for the game host's module loading (TaleWorlds.ObjectSystem): what the example and the tests call to load the module.
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.ObjectSystem
{
    public static class ModuleLoader
    {
        /// <summary>
        /// Reads the folder's SubModule.xml, creates its SubModuleClassType from its DLL, calls
        /// OnSubModuleLoad and loads the item data file that it names into ItemObject.All.
        /// </summary>
        public static MBSubModuleBase Load(string moduleFolder)
        {
            XElement module = XDocument.Load(moduleFolder + "SubModule.xml").Root;
            XElement subModule = module.Element("SubModule");
            Assembly assembly = Assembly.LoadFrom(moduleFolder + (string)subModule.Attribute("DLLName"));
            MBSubModuleBase instance = (MBSubModuleBase)assembly.CreateInstance((string)subModule.Attribute("SubModuleClassType"));
            instance.Load();
            foreach (XElement item in XDocument.Load(moduleFolder + (string)module.Element("Items").Attribute("path")).Root.Elements("Item"))
            {
                ItemObject.All.Add(new ItemObject((string)item.Attribute("id"), (string)item.Attribute("name"), (int)item.Attribute("missile_speed"), (bool)item.Attribute("ranged"), (bool)item.Attribute("consumable")));
            }
            return instance;
        }
    }
}
