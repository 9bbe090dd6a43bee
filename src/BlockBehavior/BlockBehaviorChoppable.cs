/*
 * Lets a player turn this block into another block by holding right click on it with an axe for at
 * least one second. Initialize keeps the target code from the "result" property, and OnLoaded
 * looks that code up as a block and builds a help entry that lists axe stacks.
 * OnBlockInteractStart checks claim access and that an axe is held, then starts the hold.
 * OnBlockInteractStep animates the swing and keeps the hold going. OnBlockInteractStop swaps the
 * block on the server once the hold reached one second.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace LittleThings
{
    public class BlockBehaviorChoppable : BlockBehavior
    {
        private Block resultBlock;
        private string resultCode;
        private AssetLocation choppingSound;

        private WorldInteraction[] interactions;

        public BlockBehaviorChoppable(Block block) : base(block) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);

            choppingSound = new AssetLocation("sounds/block/wood-tool");
            // Only the code is kept here; OnLoaded turns it into a block.
            resultCode = properties["result"]?.AsString();
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            // If this lookup gives null, Start returns false and Stop skips the swap, so the block
            // can never be chopped.
            resultBlock = api.World.GetBlock(new AssetLocation(resultCode));

            // The help array is cached under one fixed key, so every block with this behavior
            // shares the array built on the first load. Because of that it must not depend on this
            // block's result.
            interactions = ObjectCacheUtil.GetOrCreate(api, "logChoppingHelp", delegate ()
            {

                List<ItemStack> stacklist = new List<ItemStack>();
                foreach (CollectibleObject collectible in api.World.Collectibles)
                {
                    if (collectible is ItemAxe)
                    {
                        // Every axe adds its handbook stacks, so the help shows each axe variant
                        // as a valid tool.
                        List<ItemStack> stacks = collectible.GetHandBookStacks(api as ICoreClientAPI);
                        if (stacks != null) stacklist.AddRange(stacks);
                    }
                }
                return new WorldInteraction[]
                {
                    new WorldInteraction()
                    {
                        ActionLangCode = "littlethings:blockhelp-log-rightclick-axe",
                        MouseButton = EnumMouseButton.Right,

                        Itemstacks = stacklist.ToArray()
                    }
                };
            });
        }

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            // Without Use access in the land claim, handling is left unchanged and the interaction
            // does not start.
            if (!world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.Use))
            {
                return false;
            }

            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            if (hotbarSlot.Empty) return false;
            if (!(hotbarSlot.Itemstack.Collectible is ItemAxe)) return false;

            // From here on, the block's own right-click handling is suppressed for axes, even when
            // no result block exists.
            handling = EnumHandling.PreventDefault;

            if (resultBlock != null)
            {
                world.PlaySoundAt(choppingSound, byPlayer.Entity, byPlayer);
                // Returning true starts the hold, so OnBlockInteractStep runs until it returns
                // false or the player lets go.
                return true;
            }

            return false;
        }

        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            if (blockSel == null) return false;

            handling = EnumHandling.PreventDefault;

            (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemAttack);

            // Playing the sound on roughly one step in ten keeps it sparse during the hold.
            if (world.Rand.NextDouble() < 0.1)
            {
                world.PlaySoundAt(choppingSound, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z, byPlayer);
            }

            // The client keeps going until the player releases, while the server stops at one
            // second. For example, a hold ended at 0.6 s changes nothing, and one that reaches 1.2
            // s is swapped in Stop.
            return world.Side == EnumAppSide.Client || secondsUsed < 1f;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling)
        {
            handling = EnumHandling.PreventDefault;

            // Only the server changes the world; the client only animates and plays sounds.
            if (secondsUsed >= 1f && resultBlock != null && world.Side == EnumAppSide.Server)
            {
                // The old block is replaced in place, and no drops are spawned here.
                world.BlockAccessor.SetBlock(resultBlock.BlockId, blockSel.Position);

                world.PlaySoundAt(choppingSound, blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z, byPlayer);
            }
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer, ref EnumHandling handling)
        {
            // The axe help entry comes first, followed by whatever the base behavior offers.
            return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer, ref handling));
        }

    }
}
