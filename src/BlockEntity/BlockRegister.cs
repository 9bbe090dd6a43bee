/*
 * Registers the chopping block's block class and entity class names so JSON assets can refer to
 * them.
 */
using Vintagestory.API;
using Vintagestory.API.Common;

namespace LittleThings
{
    public class BlockRegister : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterBlockClass("BlockChoppingBlock", typeof(BlockChoppingBlock));
            api.RegisterBlockEntityClass("BlockEntityChoppingBlock", typeof(BlockEntityChoppingBlock));
        }
    }
}
