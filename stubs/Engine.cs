// Stands in for the game host's API (TaleWorlds.Engine): the part that the module calls.
namespace TaleWorlds.Engine
{
    public class GameEntity
    {
    }
}
