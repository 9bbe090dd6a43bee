using System.Collections.Generic;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace LittleThings
{
    /// <summary>
    /// Block class for the chopping block. The held ingredient and the chopping logic live in
    /// BlockEntityChoppingBlock.
    /// </summary>
    public class BlockChoppingBlock : Block
    {
        private WorldInteraction[] interactions;

        public override void OnLoaded(ICoreAPI api)
        {
            // Help text is only built on the client, so interactions stays null on the server.
            if (api.Side != EnumAppSide.Client) return;

            ICoreClientAPI capi = api as ICoreClientAPI;

            interactions = ObjectCacheUtil.GetOrCreate(api, "choppingBlockHelp", delegate ()
            {

                List<ItemStack> stacklistIngredients = new List<ItemStack>();
                List<ItemStack> stacklistTools = new List<ItemStack>();

                // The result is cached, so the ingredient list reflects the recipes registered at
                // the first call. Recipes added later are not shown.
                foreach (ChoppingBlockRecipe recipe in ChoppingBlockRecipeRegistry.Instance().Recipes)
                {
                    stacklistIngredients.Add(recipe.Ingredient.ResolvedItemstack);
                }

                foreach (CollectibleObject collectible in api.World.Collectibles)
                {
                    if (collectible is ItemAxe)
                    {
                        List<ItemStack> stacks = collectible.GetHandBookStacks(capi);
                        if (stacks != null) stacklistTools.AddRange(stacks);
                    }
                }

                return new WorldInteraction[] {
                    new WorldInteraction()
                    {
                        ActionLangCode = "littlethings:blockhelp-choppingblock-rightclick-ingredient",
                        MouseButton = EnumMouseButton.Right,

                        Itemstacks = stacklistIngredients.ToArray()
                    },
                    new WorldInteraction() {
                        ActionLangCode = "littlethings:blockhelp-choppingblock-leftclick-axe",
                        MouseButton = EnumMouseButton.Left,

                        Itemstacks = stacklistTools.ToArray()
                    }
                };
            });
        }

        public override bool OnBlockInteractStart(
            IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            BlockEntityChoppingBlock blockEntity =
                world.BlockAccessor.GetBlockEntity(blockSel.Position)
                as BlockEntityChoppingBlock;

            // All right-click handling is passed to the block entity.
            return blockEntity.OnPlayerInteract(world, byPlayer);
        }

        public override void OnBlockBroken(
        IWorldAccessor world, BlockPos pos, IPlayer byPlayer,
        float dropQuantityMultiplier = 1f)
        {
            BlockEntityChoppingBlock blockEntity =
                world.BlockAccessor.GetBlockEntity(pos)
                as BlockEntityChoppingBlock;

            ItemSlot held = byPlayer.InventoryManager.ActiveHotbarSlot;
            // Breaking with an axe while an ingredient is present chops it instead. The block is
            // only removed when this returns true.
            bool dropBlock = blockEntity.OnPlayerBreak(world, byPlayer, held);

            if (dropBlock)
            {
                base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            }
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            // Cloned so the caller cannot change the shared drop stack.
            return Drops[0].ResolvedItemstack.Clone();
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }
    }
}
