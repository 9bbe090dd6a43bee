/*
 * Registers the chopping behavior under the name "Choppable" so block JSON can attach it.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace LittleThings
{
    public class BlockBehaviorRegister : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterBlockBehaviorClass("Choppable", typeof(BlockBehaviorChoppable));
        }
    }
}
