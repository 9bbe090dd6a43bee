/*
 * Holds at most one item on a chopping block and turns it into a recipe output when the block is
 * broken with an axe. With an empty hand, right click takes the item back; holding an item that
 * matches a recipe ingredient puts one in. OnPlayerBreak returns false only after a chop and true
 * in every other case. Recipes come from the shared registry, which the server-side loader fills,
 * and matching is by collectible code alone. After any change to the slot, display mesh 0 is
 * rebuilt and the entity is marked dirty so the item shown stays in step with the inventory.
 */
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace LittleThings
{
    public class BlockEntityChoppingBlock : BlockEntityDisplay
    {
        // Ingredient in and out with right click, axe to chop it

        internal InventoryGeneric inventory;
        public override InventoryBase Inventory
        {
            get { return inventory; }
        }

        public override string InventoryClassName
        {
            get { return "choppingblockcontainer"; }
        }

        public ItemSlot inputSlot
        {
            get { return inventory[0]; }
        }

        public BlockEntityChoppingBlock()
        {
            // Each slot holds at most one item, so only one piece sits on the block at a time.
            inventory = new InventoryGeneric(1, null, null, delegate (int id, InventoryGeneric self)
            {
                return new ItemSlotSurvival(self) { MaxSlotStackSize = 1 };
            });

            // One mesh entry matches the single slot, and updateMesh(0) rebuilds it.
            meshes = new MeshData[1];
        }

        /// <summary>
        /// The first recipe in registry order whose ingredient code equals the input's full code
        /// wins; null means no recipe matches.
        /// </summary>
        internal ChoppingBlockRecipe GetMatchingRecipe(CollectibleObject input)
        {
            foreach (ChoppingBlockRecipe recipe in ChoppingBlockRecipeRegistry.Instance().Recipes)
            {
                IItemStack recipeInput = recipe.Ingredient.ResolvedItemstack;
                if (recipeInput.Collectible.Code.Equals(input.Code))
                {
                    return recipe;
                }
            }
            return null;
        }

        internal bool OnPlayerInteract(IWorldAccessor world, IPlayer player)
        {
            ItemSlot slot = player.InventoryManager.ActiveHotbarSlot;

            // An empty hand means take; anything held means try to put it in.
            if (slot.Empty)
            {
                if (TryTake(player)) return true;
            }
            else
            {
                CollectibleObject item = slot.Itemstack.Collectible;
                ChoppingBlockRecipe usableRecipe = GetMatchingRecipe(item);
                if (usableRecipe != null)
                {
                    // The sound is read before TryPut, because the move can empty the hotbar slot.
                    AssetLocation sound = slot.Itemstack.Block.Sounds.Place;

                    if (TryPut(slot, player))
                    {
                        Api.World.PlaySoundAt(sound, player.Entity, player);
                        return true;
                    }
                }
            }

            return false;
        }

        internal bool OnPlayerBreak(IWorldAccessor world, IPlayer player, ItemSlot held)
        {
            // There is nothing to chop, or no tool is held, so no chop happens.
            if (inputSlot.Empty) return true;

            if (held.Empty) return true;

            ItemStack stack = held.Itemstack;
            if (stack.Collectible is ItemAxe)
            {
                // The item is removed first, and the recipe is then looked up from the removed
                // stack.
                ItemStack ChoppingBlockInput = inputSlot.TakeOut(1);
                ChoppingBlockRecipe recipe = GetMatchingRecipe(ChoppingBlockInput.Collectible);
                // Cloning keeps the spawned item separate from the recipe's resolved stack, which
                // every chop reuses.
                ItemStack output = recipe.Output.ResolvedItemstack.Clone();
                AssetLocation woodsound = new AssetLocation("sounds/block/wood-tool");

                // Pos plus 0.5 on each axis puts the drop at the block's centre.
                Api.World.SpawnItemEntity(output, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
                Api.World.PlaySoundAt(woodsound, player.Entity, player);

                // Each chop costs the axe one point of durability.
                stack.Item.DamageItem(world, null, held, 1);

                updateMesh(0);
                MarkDirty(true);
                return false;
            }
            return true;
        }

        private bool TryPut(ItemSlot slot, IPlayer player)
        {
            if (inputSlot.Empty)
            {
                // At most one item moves; when none moves, the mesh and sync are left alone.
                int moved = slot.TryPutInto(Api.World, inputSlot, 1);
                if (moved > 0)
                {
                    updateMesh(0);
                    MarkDirty(true);
                }
                return moved > 0;
            }
            return false;
        }

        private bool TryTake(IPlayer player)
        {
            if (!inputSlot.Empty)
            {
                ItemStack stack = inputSlot.TakeOut(1);

                if (player.InventoryManager.TryGiveItemstack(stack, false))
                {
                    AssetLocation sound = stack.Block.Sounds.Place;
                    Api.World.PlaySoundAt(sound, player.Entity, player);
                }

                // Whatever the player could not take is dropped at the block's centre.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5), null);
                }

                updateMesh(0);
                MarkDirty(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shrinks the item to 75% around the block's horizontal centre and then lifts it half a
        /// block. For example, a full cube spanning 0 to 1 ends up spanning 0.125 to 0.875 across
        /// and 0.5 to 1.25 upward.
        /// </summary>
        protected override void translateMesh(MeshData mesh, int index)
        {
            mesh.Scale(new Vec3f(0.5f, 0, 0.5f), 0.75f, 0.75f, 0.75f);
            mesh.Translate(0, 0.5f, 0);
        }
    }
}
