/*
 * An empty mod system with no overrides; it adds no behavior itself.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace LittleThings
{
    public class LittleThingsMod : ModSystem
    {
    }
}
