/*
 * Loads chopping-block recipes on the server only, once the save game has loaded. Every JSON asset
 * under recipes/choppingblock is read as one recipe object or an array of them. Each enabled
 * recipe is either expanded into one clone per wildcard variant or kept as it is. Each resulting
 * recipe is resolved against the world, and only the ones that resolve are added to the shared
 * registry. The loaded and ignored totals are logged at the end. Dispose clears the registry.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace LittleThings
{
    public class LittleThingsRecipeLoader : ModSystem
    {
        public ICoreServerAPI sapi;

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            return forSide == EnumAppSide.Server;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);

            sapi = api;

            // Creates the registry before any loading happens.
            ChoppingBlockRecipeRegistry.Instance();
            // Loading waits until the save game has loaded.
            api.Event.SaveGameLoaded += LoadRecipes;
        }

        public override void Dispose()
        {
            base.Dispose();

            ChoppingBlockRecipeRegistry.Dispose();
        }

        public void LoadRecipes()
        {
            LoadChoppingBlockRecipes();
        }

        public void LoadChoppingBlockRecipes()
        {
            Dictionary<AssetLocation, JToken> recipeAssets = sapi.Assets.GetMany<JToken>(sapi.Server.Logger, "recipes/choppingblock");
            int recipeQuantity = 0;
            int ignored = 0;

            foreach (KeyValuePair<AssetLocation, JToken> val in recipeAssets)
            {
                // An object holds one recipe and an array holds several. Any other token is
                // skipped without being counted.
                if (val.Value is JObject)
                {
                    ChoppingBlockRecipe recipe = val.Value.ToObject<ChoppingBlockRecipe>();
                    // Disabled recipes are skipped silently and do not count as ignored.
                    if (!recipe.Enabled) continue;

                    LoadChoppingBlockRecipe(val.Key, recipe, ref recipeQuantity, ref ignored);
                }

                if (val.Value is JArray)
                {
                    foreach (JToken token in val.Value as JArray)
                    {
                        ChoppingBlockRecipe recipe = token.ToObject<ChoppingBlockRecipe>();
                        if (!recipe.Enabled) continue;

                        LoadChoppingBlockRecipe(val.Key, recipe, ref recipeQuantity, ref ignored);
                    }
                }
            }

            sapi.World.Logger.Event("{0} chopping block recipes loaded, {1} ignored", recipeQuantity, ignored);
            sapi.World.Logger.StoryEvent(Lang.Get("littlethings:The split wood..."));
        }

        private void LoadChoppingBlockRecipe(AssetLocation path, ChoppingBlockRecipe recipe, ref int countRegistered, ref int countIgnored)
        {
            if (!recipe.Enabled) return;
            // The asset's location becomes the name when the JSON gives none.
            if (recipe.Name == null) recipe.Name = path;

            string errorCode = "chopping block recipe";
            string name = null;
            // name receives the ingredient's Name, which serves as the placeholder key.
            string[] subNames = recipe.GetNameToCodeMapping(sapi.World, ref name);

            if (subNames.Length > 0)
            {
                List<ChoppingBlockRecipe> subRecipes = new List<ChoppingBlockRecipe>();
                for (int i = 0; i < subNames.Length; i++)
                {
                    // One clone is added per variant, so subRecipes[i] is always that variant's
                    // copy.
                    if (subRecipes.Count == i) subRecipes.Add(recipe.Clone());

                    ChoppingBlockRecipe subRecipe = subRecipes[i];
                    if (subRecipe.Ingredient != null)
                    {
                        if (subRecipe.Ingredient.Name == name)
                        {
                            // Puts the variant in place of "*"; for example, "log-*-ud" with "oak"
                            // becomes "log-oak-ud".
                            subRecipe.Ingredient.Code = subRecipe.Ingredient.Code.CopyWithPath(subRecipe.Ingredient.Code.Path.Replace("*", subNames[i % subNames.Length]));
                        }
                    }

                    // The output's placeholder gets the same variant, which keeps the input and
                    // output paired.
                    subRecipe.Output.FillPlaceHolder(name, subNames[i % subNames.Length]);
                }

                if (subRecipes.Count == 0)
                {
                    sapi.World.Logger.Warning("{1} file {0} uses wildcards, but has no matching block / item", path, errorCode);
                }

                foreach (var subRecipe in subRecipes)
                {
                    // Each variant is resolved on its own, so one bad variant is counted as
                    // ignored without dropping the others.
                    if (subRecipe.Resolve(sapi.World, errorCode + " " + path))
                    {
                        ChoppingBlockRecipeRegistry.Instance().Recipes.Add(subRecipe);
                        countRegistered++;
                    }
                    else
                    {
                        countIgnored++;
                    }
                }
            }
            else
            {
                // A recipe without a wildcard is resolved and registered as it is.
                if (!recipe.Resolve(sapi.World, errorCode + " " + path))
                {
                    countIgnored++;
                    return;
                }

                ChoppingBlockRecipeRegistry.Instance().Recipes.Add(recipe);
                countRegistered++;
            }
        }
    }
}
