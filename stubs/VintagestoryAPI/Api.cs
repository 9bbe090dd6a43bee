// Stand-in for the Vintage Story game: the client, server, config, data, math and util types that the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI { }
    public interface IClientPlayer : IPlayer { void TriggerFpAnimation(EnumHandInteract anim); }

    public class WorldInteraction
    {
        public string ActionLangCode;
        public EnumMouseButton MouseButton;
        public ItemStack[] Itemstacks;
    }

    public class MeshData
    {
        public float[] xyz;

        public void Translate(float x, float y, float z)
        {
            for (int i = 0; i < xyz.Length; i += 3) { xyz[i] += x; xyz[i + 1] += y; xyz[i + 2] += z; }
        }

        public void Scale(Vec3f origin, float scaleX, float scaleY, float scaleZ)
        {
            Translate(-origin.X, -origin.Y, -origin.Z);
            for (int i = 0; i < xyz.Length; i += 3) { xyz[i] *= scaleX; xyz[i + 1] *= scaleY; xyz[i + 2] *= scaleZ; }
            Translate(origin.X, origin.Y, origin.Z);
        }
    }
}

namespace Vintagestory.API.Server
{
    public interface ICoreServerAPI : ICoreAPI
    {
        IServerEventAPI Event { get; }
        IAssetManager Assets { get; }
        IServerAPI Server { get; }
    }

    public interface IServerEventAPI { event Action SaveGameLoaded; }
    public interface IAssetManager { Dictionary<AssetLocation, T> GetMany<T>(ILogger logger, string pathBegins); }
    public interface IServerAPI { ILogger Logger { get; } }
}

namespace Vintagestory.API.Config
{
    public static class Lang
    {
        internal static Dictionary<string, string> Entries = new Dictionary<string, string>();
        public static string Get(string key, params object[] args) => Entries.TryGetValue(key, out string text) ? string.Format(text, args) : key;
    }
}

namespace Vintagestory.API.Datastructures
{
    public class JsonObject
    {
        private readonly JToken token;
        public JsonObject(JToken token) { this.token = token; }
        public JsonObject this[string key] => new JsonObject(token?[key]);
        public string AsString() => (string)token;
    }
}

namespace Vintagestory.API.MathTools
{
    public record BlockPos(int X, int Y, int Z)
    {
        public Vec3d ToVec3d() => new Vec3d(X, Y, Z);
    }

    public record Vec3d(double X, double Y, double Z)
    {
        public Vec3d Add(double x, double y, double z) => new Vec3d(X + x, Y + y, Z + z);
    }

    public record Vec3f(float X, float Y, float Z);
}

namespace Vintagestory.API.Util
{
    public static class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, params T[] elements) => elements == null ? array : array.Concat(elements).ToArray();
        public static bool Contains<T>(this T[] array, T value) => Array.IndexOf(array, value) >= 0;
    }

    public static class ObjectCacheUtil
    {
        public static T GetOrCreate<T>(ICoreAPI api, string key, Func<T> onRequireCreate)
        {
            if (!api.ObjectCache.TryGetValue(key, out object value)) api.ObjectCache[key] = value = onRequireCreate();
            return (T)value;
        }
    }

    public static class WildcardUtil
    {
        /// <summary>
        /// Only the '*' wildcard is handled in this stub: a path starting with '@', which the game
        /// reads as a regular expression, is matched here as literal text.
        /// </summary>
        public static bool Match(AssetLocation wildCard, AssetLocation inputCode) =>
            wildCard.Domain == inputCode.Domain && Regex.IsMatch(inputCode.Path, "^" + Regex.Escape(wildCard.Path).Replace("\\*", ".*") + "$");
    }
}
