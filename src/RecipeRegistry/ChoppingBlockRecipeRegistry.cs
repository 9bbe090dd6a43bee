/*
 * Keeps the chopping-block recipes in one static registry, and defines the recipe type with its
 * resolving, byte serialization and wildcard expansion. Instance() creates the registry on first
 * use, and Dispose() drops it so the next Instance() starts with an empty list. A recipe resolves
 * its ingredient and then its output. ToBytes and FromBytes use the same field order: Code, Name,
 * Ingredient, then Output. GetNameToCodeMapping lists the variants that fill a single "*" in the
 * ingredient path, and the loader turns each one into its own cloned recipe.
 */
using System.Collections.Generic;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace LittleThings
{
    public class ChoppingBlockRecipeRegistry
    {
        /// <summary>
        /// Both accessors go through the static instance, so they reach the list of whichever
        /// registry Instance() last created.
        /// </summary>
        public List<ChoppingBlockRecipe> Recipes
        {
            get {
                return instance.recipes;
            }
            set {
                instance.recipes = value;
            }
        }

        private static ChoppingBlockRecipeRegistry instance;
        private List<ChoppingBlockRecipe> recipes = new List<ChoppingBlockRecipe>();

        public static ChoppingBlockRecipeRegistry Instance()
        {
            if (instance == null) instance = new ChoppingBlockRecipeRegistry();
            return instance;
        }

        public static void Dispose()
        {
            if(instance == null) return;
            // The next Instance() call builds a new registry with an empty recipe list.
            instance = null;
        }
    }

    public class ChoppingBlockRecipe : IByteSerializable
    {
        public string Code;
        public CraftingRecipeIngredient Ingredient;
        public JsonItemStack Output;
        public AssetLocation Name { get; set; }
        /// <summary>
        /// A recipe whose JSON omits this key loads as enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Resolving stops at the first failure, after logging which part could not be resolved.
        /// </summary>
        public bool Resolve(IWorldAccessor worldAccessor, string source)
        {
            if (!Ingredient.Resolve(worldAccessor, Code))
            {
                worldAccessor.Logger.Error("Chopping block recipe {0}: Cannot resolve ingredient {1}.", Code, Ingredient.Code);
                return false;
            }

            if (!Output.Resolve(worldAccessor, Code))
            {
                worldAccessor.Logger.Error("Chopping block recipe {0}: Cannot resolve output {1}.", Code, Output.Code);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order must match FromBytes. Enabled is not written, so a read-back recipe keeps its
        /// default of true.
        /// </summary>
        public void ToBytes(BinaryWriter writer)
        {
            writer.Write(Code);
            writer.Write(Name.ToShortString());
            Ingredient.ToBytes(writer);
            Output.ToBytes(writer);
        }

        public void FromBytes(BinaryReader reader, IWorldAccessor resolver)
        {
            Ingredient = new CraftingRecipeIngredient();
            Output = new JsonItemStack();
            Code = reader.ReadString();
            Name = new AssetLocation(reader.ReadString());

            Ingredient.FromBytes(reader, resolver);
            Output.FromBytes(reader, resolver.ClassRegistry);
            Output.Resolve(resolver, "RecipeChoppingBlock [FromBytes]");
        }

        public string[] GetNameToCodeMapping(IWorldAccessor world, ref string name)
        {
            // Only an ingredient path containing "*" expands; the empty result makes the loader
            // treat the recipe as a plain one.
            if (Ingredient == null || !Ingredient.Code.Path.Contains("*")) return new string[0];

            int index = Ingredient.Code.Path.IndexOf("*");
            // Counts the characters after the first "*". For example, the path "log-*-ud" gives
            // index 4 and 8 - 4 - 1 = 3 characters, which is "-ud".
            int subpathMinLength = Ingredient.Code.Path.Length - index - 1;

            List<string> variants = new List<string>();

            foreach (CollectibleObject obj in world.Collectibles)
            {
                if (obj.IsMissing) continue;
                if (!WildcardUtil.Match(Ingredient.Code, obj.Code)) continue;

                string wildcardPart = obj.Code.Path.Substring(index);
                // Continuing the example, "log-oak-ud" gives "oak-ud" after index 4, and dropping
                // its last 3 characters leaves "oak".
                string variant = wildcardPart.Substring(0, wildcardPart.Length - subpathMinLength);

                // When AllowedVariants is set, matches outside that list are dropped.
                if (Ingredient.AllowedVariants != null && !Ingredient.AllowedVariants.Contains(variant)) continue;

                variants.Add(variant);
            }

            // The ingredient's Name is passed back as the placeholder key used to fill in the
            // output.
            name = Ingredient.Name;

            return variants.ToArray();
        }

        /// <summary>
        /// Ingredient and output are cloned so that each wildcard variant can rewrite its own
        /// copies and leave the template alone.
        /// </summary>
        public ChoppingBlockRecipe Clone()
        {
            return new ChoppingBlockRecipe()
            {
                Ingredient = Ingredient.Clone(),
                Output = Output.Clone(),
                Code = Code,
                Enabled = Enabled,
                Name = Name
            };
        }
    }
}
