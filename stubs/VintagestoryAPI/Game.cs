// Stand-in for the Vintage Story game: a plain engine for one side over an assets folder and a mod, with one world and one player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace Vintagestory
{
    public class Game : ICoreServerAPI, ICoreClientAPI, IWorldAccessor, IBlockAccessor, ILandClaimAPI, IClassRegistryAPI, ILogger,
        IServerEventAPI, IAssetManager, IServerAPI, IDisposable
    {
        private readonly List<ModSystem> systems;
        private readonly Dictionary<string, Type> classes = new Dictionary<string, Type> { ["ItemAxe"] = typeof(ItemAxe) };
        private readonly Dictionary<AssetLocation, JToken> assets = new Dictionary<AssetLocation, JToken>();
        private readonly List<Block> blocks = new List<Block> { null };
        private readonly Dictionary<BlockPos, Block> placed = new Dictionary<BlockPos, Block>();
        private readonly Dictionary<BlockPos, BlockEntity> entities = new Dictionary<BlockPos, BlockEntity>();

        public EnumAppSide Side { get; }
        public Random Rand { get; } = new Random();
        public Dictionary<string, object> ObjectCache { get; } = new Dictionary<string, object>();
        public List<CollectibleObject> Collectibles { get; } = new List<CollectibleObject>();
        public List<string> LogLines = new List<string>();
        public List<ItemStack> Spawned = new List<ItemStack>();
        public HashSet<BlockPos> Claimed = new HashSet<BlockPos>();
        public Player Player = new Player();
        public event Action SaveGameLoaded;

        public Game(EnumAppSide side, string assetsPath, Assembly mod)
        {
            Side = side;
            systems = mod.GetTypes().Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract)
                .Select(t => (ModSystem)Activator.CreateInstance(t)).Where(m => m.ShouldLoad(side)).ToList();
            systems.ForEach(m => m.Start(this));
            systems.ForEach(m => { if (side == EnumAppSide.Server) m.StartServerSide(this); else m.StartClientSide(this); });

            foreach (string file in Directory.GetFiles(assetsPath, "*.json", SearchOption.AllDirectories).Order())
            {
                string[] parts = Path.GetRelativePath(assetsPath, file).Replace('\\', '/').Split('/', 2);
                assets[new AssetLocation(parts[0], parts[1])] = JToken.Parse(File.ReadAllText(file));
            }
            foreach (var (location, json) in assets)
            {
                if (location.Path == "lang/en.json") foreach (var entry in (JObject)json) Lang.Entries[location.Domain + ":" + entry.Key] = (string)entry.Value;
                if (location.Path.StartsWith("patches/")) foreach (JToken patch in json.Where(p => (string)p["op"] == "add")) Patch(patch);
            }
            foreach (var (location, json) in assets.Where(a => a.Key.Path.StartsWith("blocktypes/") || a.Key.Path.StartsWith("itemtypes/")))
            {
                IEnumerable<string> codes = new[] { (string)json["code"] };
                foreach (JToken group in json["variantgroups"] ?? new JArray()) codes = codes.SelectMany(c => group["states"].Select(s => c + "-" + s)).ToList();
                foreach (string code in codes) Collectibles.Add(Make(location, json, code));
            }
            foreach (Block block in Collectibles.OfType<Block>()) block.OnLoaded(this);
            if (side == EnumAppSide.Server) SaveGameLoaded?.Invoke();
        }

        private void Patch(JToken patch)
        {
            string[] path = ((string)patch["path"]).Split('/').Skip(1).ToArray();
            JToken target = assets[new AssetLocation((string)patch["file"])];
            foreach (string key in path[..^1]) target = target is JArray list ? list[int.Parse(key)] : target[key];
            if (target is JArray array) array.Insert(path[^1] == "-" ? array.Count : int.Parse(path[^1]), patch["value"]);
            else target[path[^1]] = patch["value"];
        }

        private CollectibleObject Make(AssetLocation location, JToken json, string code)
        {
            bool isBlock = location.Path.StartsWith("blocktypes/");
            string className = (string)json["class"];
            var collectible = (CollectibleObject)Activator.CreateInstance(className != null ? classes[className] : isBlock ? typeof(Block) : typeof(Item));
            collectible.Code = new AssetLocation(location.Domain, code);
            collectible.Durability = (int?)json["durability"] ?? 0;
            if (collectible is Block block)
            {
                block.BlockId = blocks.Count;
                blocks.Add(block);
                block.EntityClass = (string)json["entityClass"];
                block.Sounds = json["sounds"]?.ToObject<BlockSounds>();
                block.Drops = new[] { new JsonItemStack { Code = block.Code, ResolvedItemstack = new ItemStack(block) } };
                block.BlockBehaviors = (json["behaviors"] ?? new JArray()).Select(b =>
                {
                    var behavior = (BlockBehavior)Activator.CreateInstance(classes[(string)b["name"]], block);
                    behavior.Initialize(new JsonObject(b["properties"]));
                    return behavior;
                }).ToArray();
            }
            return collectible;
        }

        public IWorldAccessor World => this;
        public ILogger Logger => this;
        public IClassRegistryAPI ClassRegistry => this;
        public IBlockAccessor BlockAccessor => this;
        public ILandClaimAPI Claims => this;
        IServerEventAPI ICoreServerAPI.Event => this;
        public IAssetManager Assets => this;
        public IServerAPI Server => this;

        public void RegisterBlockClass(string className, Type blockType) => classes[className] = blockType;
        public void RegisterBlockEntityClass(string className, Type blockentityType) => classes[className] = blockentityType;
        public void RegisterBlockBehaviorClass(string className, Type blockBehaviorType) => classes[className] = blockBehaviorType;

        public Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins) =>
            assets.Where(a => a.Key.Path.StartsWith(pathBegins)).ToDictionary(a => a.Key, a => a.Value.ToObject<T>());

        public Block GetBlock(AssetLocation code) => Collectibles.OfType<Block>().FirstOrDefault(b => b.Code.Equals(code));
        public Block GetBlock(BlockPos pos) => placed.GetValueOrDefault(pos);
        public BlockEntity GetBlockEntity(BlockPos position) => entities.GetValueOrDefault(position);

        public void SetBlock(int blockId, BlockPos pos)
        {
            placed.Remove(pos);
            entities.Remove(pos);
            if (blockId == 0) return;
            Block block = placed[pos] = blocks[blockId];
            if (block.EntityClass == null) return;
            var entity = (BlockEntity)Activator.CreateInstance(classes[block.EntityClass]);
            entity.Pos = pos;
            entity.Initialize(this);
            entities[pos] = entity;
        }

        /// <summary>
        /// Access is refused only at positions in Claimed, and the player and flag are ignored,
        /// unlike the game, which checks land claims and the player's privileges.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag) => !Claimed.Contains(pos);
        /// <summary>
        /// Sounds are dropped in this stub, whereas the game plays them.
        /// </summary>
        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null) { }
        public void PlaySoundAt(AssetLocation location, double x, double y, double z, IPlayer dualCallByPlayer = null) { }
        /// <summary>
        /// The stack is only recorded in Spawned, unlike the game, which creates an item entity in
        /// the world at the given position.
        /// </summary>
        public void SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null) => Spawned.Add(itemstack);

        public void Error(string format, params object[] args) => LogLines.Add("[Error] " + string.Format(format, args));
        public void Warning(string format, params object[] args) => LogLines.Add("[Warning] " + string.Format(format, args));
        public void Event(string format, params object[] args) => LogLines.Add("[Event] " + string.Format(format, args));
        public void StoryEvent(string format, params object[] args) => LogLines.Add("[StoryEvent] " + string.Format(format, args));

        public void Hold(string code) =>
            Player.ActiveHotbarSlot.Itemstack = code == null ? null : new ItemStack(Collectibles.First(c => c.Code.Equals(new AssetLocation(code))));

        public void Use(BlockPos pos, float seconds)
        {
            Block block = GetBlock(pos);
            var selection = new BlockSelection { Position = pos };
            if (!block.OnBlockInteractStart(this, Player, selection)) return;
            float used = 0;
            // The game calls the step once per tick with the real elapsed time; here time advances
            // in fixed steps of 0.125 seconds, capped at the total, e.g. 0.3 gives 0.125, 0.25,
            // then 0.3.
            while (used < seconds && block.OnBlockInteractStep(used = Math.Min(seconds, used + 0.125f), this, Player, selection)) { }
            block.OnBlockInteractStop(used, this, Player, selection);
        }

        public void Dispose() => systems.ForEach(m => m.Dispose());
    }

    public class Player : IClientPlayer, IPlayerInventoryManager
    {
        public InventoryGeneric Hotbar = new InventoryGeneric(10, "hotbar", null, (id, self) => new ItemSlot(self));
        public EntityPlayer Entity { get; } = new EntityPlayer();
        public IPlayerInventoryManager InventoryManager => this;
        /// <summary>
        /// The active slot is fixed at the first hotbar slot, whereas in the game it follows the
        /// player's selection.
        /// </summary>
        public ItemSlot ActiveHotbarSlot => Hotbar[0];

        /// <summary>
        /// The whole stack goes into the first empty hotbar slot and never merges with a matching
        /// stack, unlike the game, which also merges into existing stacks.
        /// </summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            ItemSlot free = Hotbar.slots.FirstOrDefault(s => s.Empty);
            if (free == null) return false;
            free.Itemstack = itemstack.Clone();
            itemstack.StackSize = 0;
            return true;
        }

        /// <summary>
        /// No animation plays in this stub.
        /// </summary>
        public void TriggerFpAnimation(EnumHandInteract anim) { }
    }
}
