// Stand-in for the Vintage Story game: the Vintagestory.API.Common types that the mod calls, written from its calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Vintagestory.API.Common.Entities
{
    public class Entity { }
    public class EntityPlayer : Entity { }
}

namespace Vintagestory.API.Common
{
    public enum EnumAppSide { Server, Client }
    public enum EnumHandling { PassThrough, PreventDefault, PreventSubsequent }
    public enum EnumBlockAccessFlags { Use }
    public enum EnumMouseButton { Left, Right }
    public enum EnumHandInteract { HeldItemAttack }
    public enum EnumItemClass { Block, Item }

    public record AssetLocation(string Domain, string Path)
    {
        public AssetLocation(string code) : this(code.Contains(':') ? code[..code.IndexOf(':')] : "game", code[(code.IndexOf(':') + 1)..]) { }
        public static implicit operator AssetLocation(string code) => code == null ? null : new AssetLocation(code);
        public AssetLocation CopyWithPath(string path) => this with { Path = path };
        public string ToShortString() => Domain == "game" ? Path : ToString();
        public override string ToString() => Domain + ":" + Path;
    }

    public abstract class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual void Start(ICoreAPI api) { }
        public virtual void StartServerSide(ICoreServerAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        Dictionary<string, object> ObjectCache { get; }
        void RegisterBlockClass(string className, Type blockType);
        void RegisterBlockEntityClass(string className, Type blockentityType);
        void RegisterBlockBehaviorClass(string className, Type blockBehaviorType);
    }

    public interface IWorldAccessor
    {
        EnumAppSide Side { get; }
        Random Rand { get; }
        ILogger Logger { get; }
        IClassRegistryAPI ClassRegistry { get; }
        IBlockAccessor BlockAccessor { get; }
        ILandClaimAPI Claims { get; }
        List<CollectibleObject> Collectibles { get; }
        Block GetBlock(AssetLocation code);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null);
        void PlaySoundAt(AssetLocation location, double x, double y, double z, IPlayer dualCallByPlayer = null);
        void SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
    }

    public interface IBlockAccessor
    {
        void SetBlock(int blockId, BlockPos pos);
        BlockEntity GetBlockEntity(BlockPos position);
    }

    public interface ILandClaimAPI { bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag); }
    public interface IClassRegistryAPI { }

    public interface ILogger
    {
        void Error(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Event(string format, params object[] args);
        void StoryEvent(string format, params object[] args);
    }

    public interface IPlayer
    {
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
    }

    public interface IPlayerInventoryManager
    {
        ItemSlot ActiveHotbarSlot { get; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
    }

    public class BlockSelection { public BlockPos Position; }

    public interface IItemStack { CollectibleObject Collectible { get; } }

    public class ItemStack : IItemStack
    {
        public ItemStack(CollectibleObject collectible, int stacksize = 1) { Collectible = collectible; StackSize = stacksize; Durability = collectible.Durability; }
        public CollectibleObject Collectible { get; }
        public Block Block => Collectible as Block;
        public Item Item => Collectible as Item;
        public int StackSize { get; set; }
        /// <summary>
        /// Durability is a plain field here, copied from the collectible when the stack is made,
        /// whereas the game keeps it in the stack's attributes.
        /// </summary>
        public int Durability;
        public ItemStack Clone() => (ItemStack)MemberwiseClone();
    }

    public class CollectibleObject
    {
        public AssetLocation Code;
        public bool IsMissing;
        public int Durability;
        public List<ItemStack> GetHandBookStacks(ICoreClientAPI capi) => new List<ItemStack> { new ItemStack(this) };

        public void DamageItem(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, int amount = 1)
        {
            if ((itemslot.Itemstack.Durability -= amount) <= 0) itemslot.Itemstack = null;
        }
    }

    public class Item : CollectibleObject { }

    public class BlockSounds { public AssetLocation Place; }

    public class Block : CollectibleObject
    {
        public int BlockId;
        public string EntityClass;
        public BlockSounds Sounds;
        public JsonItemStack[] Drops;
        public BlockBehavior[] BlockBehaviors = new BlockBehavior[0];

        private delegate T BehaviorCall<T>(BlockBehavior behavior, ref EnumHandling handling);

        private T HandOn<T>(T result, BehaviorCall<T> call)
        {
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                EnumHandling handling = EnumHandling.PassThrough;
                T value = call(behavior, ref handling);
                if (handling != EnumHandling.PassThrough) result = value;
                if (handling == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual void OnLoaded(ICoreAPI api)
        {
            foreach (BlockBehavior behavior in BlockBehaviors) behavior.OnLoaded(api);
        }

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            HandOn(false, (BlockBehavior b, ref EnumHandling h) => b.OnBlockInteractStart(world, byPlayer, blockSel, ref h));

        public virtual bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            HandOn(false, (BlockBehavior b, ref EnumHandling h) => b.OnBlockInteractStep(secondsUsed, world, byPlayer, blockSel, ref h));

        public virtual void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) =>
            HandOn(0, (BlockBehavior b, ref EnumHandling h) => { b.OnBlockInteractStop(secondsUsed, world, byPlayer, blockSel, ref h); return 0; });

        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) =>
            BlockBehaviors.Aggregate(new WorldInteraction[0], (all, b) =>
            {
                EnumHandling handling = EnumHandling.PassThrough;
                return all.Append(b.GetPlacedBlockInteractionHelp(world, selection, forPlayer, ref handling));
            });

        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            Vec3d at = pos.ToVec3d().Add(0.5, 0.5, 0.5);
            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityContainer container)
            {
                foreach (ItemSlot slot in container.Inventory.slots.Where(s => !s.Empty)) world.SpawnItemEntity(slot.Itemstack, at);
            }
            foreach (JsonItemStack drop in Drops) world.SpawnItemEntity(drop.ResolvedItemstack.Clone(), at);
            world.BlockAccessor.SetBlock(0, pos);
        }

        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);
    }

    public abstract class BlockBehavior
    {
        /// <summary>
        /// The block argument is discarded in this stub, unlike the game's BlockBehavior, which
        /// keeps it for its subclasses.
        /// </summary>
        public BlockBehavior(Block block) { }
        public virtual void Initialize(JsonObject properties) { }
        public virtual void OnLoaded(ICoreAPI api) { }
        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        public virtual bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) => false;
        public virtual void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref EnumHandling handling) { }
        public virtual WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer, ref EnumHandling handling) => null;
    }

    public abstract class BlockEntity
    {
        public ICoreAPI Api;
        public BlockPos Pos;
        public virtual void Initialize(ICoreAPI api) { Api = api; }
        /// <summary>
        /// MarkDirty does nothing in this stub, unlike the game, where it marks the block entity as
        /// changed so that it is saved and synced.
        /// </summary>
        public void MarkDirty(bool redrawOnClient = false) { }
    }

    public class InventoryBase
    {
        internal ItemSlot[] slots;
        public ItemSlot this[int slotId] => slots[slotId];
    }

    public class InventoryGeneric : InventoryBase
    {
        public InventoryGeneric(int quantitySlots, string invId, ICoreAPI api, Func<int, InventoryGeneric, ItemSlot> onNewSlot)
        {
            slots = Enumerable.Range(0, quantitySlots).Select(i => onNewSlot(i, this)).ToArray();
        }
    }

    public class ItemSlot
    {
        public ItemSlot(InventoryBase inventory) { }
        public ItemStack Itemstack;
        public bool Empty => Itemstack == null;
        public int MaxSlotStackSize { get; set; } = 64;

        public ItemStack TakeOut(int quantity)
        {
            ItemStack taken = Itemstack.Clone();
            taken.StackSize = Math.Min(quantity, Itemstack.StackSize);
            if ((Itemstack.StackSize -= taken.StackSize) <= 0) Itemstack = null;
            return taken;
        }

        public int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            // Stacks merge here whenever their codes match, limited only by MaxSlotStackSize (64
            // by default); the game also compares the stacks' attributes and the collectible's own
            // maximum stack size.
            if (Empty || !sinkSlot.Empty && !sinkSlot.Itemstack.Collectible.Code.Equals(Itemstack.Collectible.Code)) return 0;
            int moved = Math.Min(quantity, sinkSlot.MaxSlotStackSize - (sinkSlot.Itemstack?.StackSize ?? 0));
            if (moved <= 0) return 0;
            ItemStack taken = TakeOut(moved);
            if (sinkSlot.Empty) sinkSlot.Itemstack = taken; else sinkSlot.Itemstack.StackSize += taken.StackSize;
            return taken.StackSize;
        }
    }

    public class ItemSlotSurvival : ItemSlot
    {
        public ItemSlotSurvival(InventoryBase inventory) : base(inventory) { }
    }

    public interface IByteSerializable
    {
        void ToBytes(BinaryWriter writer);
        void FromBytes(BinaryReader reader, IWorldAccessor resolver);
    }

    public class JsonItemStack
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int StackSize = 1;
        public ItemStack ResolvedItemstack;

        public bool Resolve(IWorldAccessor resolver, string sourceForErrorLogging)
        {
            CollectibleObject found = resolver.Collectibles.FirstOrDefault(c => c.Code.Equals(Code) && (c is Block) == (Type == EnumItemClass.Block));
            ResolvedItemstack = found == null ? null : new ItemStack(found, StackSize);
            return found != null;
        }

        public JsonItemStack Clone() => (JsonItemStack)MemberwiseClone();
        public void FillPlaceHolder(string key, string value) => Code = Code.CopyWithPath(Code.Path.Replace("{" + key + "}", value));

        public void ToBytes(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.Write(Code.ToString());
            writer.Write(StackSize);
        }

        public void FromBytes(BinaryReader reader, IClassRegistryAPI instancer)
        {
            Type = (EnumItemClass)reader.ReadInt32();
            Code = new AssetLocation(reader.ReadString());
            StackSize = reader.ReadInt32();
        }
    }

    public class CraftingRecipeIngredient : JsonItemStack
    {
        public string Name;
        public string[] AllowedVariants;
        public int Quantity { get => StackSize; set => StackSize = value; }
        public new CraftingRecipeIngredient Clone() => (CraftingRecipeIngredient)MemberwiseClone();

        public void FromBytes(BinaryReader reader, IWorldAccessor resolver)
        {
            FromBytes(reader, resolver.ClassRegistry);
            Resolve(resolver, "FromBytes");
        }
    }
}
