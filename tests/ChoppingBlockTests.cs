/*
 * Tests the chopping block mod end to end against the stubbed game. They cover recipe loading and
 * serialization, turning a log into a chopping block with an axe, putting an ingredient on and
 * taking it back, chopping it, breaking and picking the block, and the client's help and
 * ingredient mesh. Each test starts one or more Game instances through Start, which records them
 * so that Dispose closes them all. Helpers act at the single position Pos, holding stacks and
 * calling Use or OnBlockBroken, and read the results back as code strings such as "4
 * game:firewood".
 */
using Vintagestory;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LittleThings.Tests;

public class ChoppingBlockTests : IDisposable
{
    private static readonly string Assets = Path.Combine(AppContext.BaseDirectory, "assets");
    private static readonly BlockPos Pos = new(0, 0, 0);
    private const string Oak = "game:log-placed-oak-ud", Birch = "game:log-placed-birch-ud", Axe = "game:axe-flint", ChoppingBlock = "littlethings:choppingblock";
    private readonly List<Game> games = new();

    /// <summary>
    /// Closes every game a test started, because Start records each one in games.
    /// </summary>
    public void Dispose() => games.ForEach(g => g.Dispose());

    private Game Start(EnumAppSide side = EnumAppSide.Server, string assets = null)
    {
        // The mod's assembly is passed so the game can load the chopping block classes; a test may
        // give its own asset folder in place of the copied build assets.
        games.Add(new Game(side, assets ?? Assets, typeof(BlockChoppingBlock).Assembly));
        return games[^1];
    }

    private static void Place(Game game, string code) => game.SetBlock(game.GetBlock(new AssetLocation(code)).BlockId, Pos);
    private static string Held(Game game) => game.Player.ActiveHotbarSlot.Itemstack?.Collectible.Code.ToString();
    private static ItemSlot Input(Game game) => ((BlockEntityChoppingBlock)game.GetBlockEntity(Pos)).inputSlot;
    private static void Break(Game game) => game.GetBlock(Pos).OnBlockBroken(game, Pos, game.Player);
    /// <summary>
    /// Formats each stack as "size code", so two oak logs read "2 game:log-placed-oak-ud"; the
    /// order follows the input.
    /// </summary>
    private static string[] Stacks(IEnumerable<ItemStack> stacks) => stacks.Select(s => s.StackSize + " " + s.Collectible.Code).ToArray();

    private static string Describe(ChoppingBlockRecipe r) =>
        $"{r.Code} {r.Name}: {r.Ingredient.ResolvedItemstack.Collectible.Code} -> {Stacks(new[] { r.Output.ResolvedItemstack })[0]}";

    private static string[] Recipes() => ChoppingBlockRecipeRegistry.Instance().Recipes.Select(Describe).ToArray();

    /// <summary>
    /// Returns a server game with a chopping block at Pos and, unless ingredient is null, that item
    /// already put on it. Null is how the theories ask for an empty block.
    /// </summary>
    private Game ChoppingBlockWith(string ingredient)
    {
        Game server = Start();
        Place(server, ChoppingBlock);
        if (ingredient == null) return server;
        server.Hold(ingredient);
        // A use of zero seconds is a plain right click, which is enough to put an ingredient on,
        // unlike the one-second hold needed to turn a log into the block.
        server.Use(Pos, 0);
        return server;
    }

    [Fact]
    public void RecipeFileLoadsOneRecipePerLogWood()
    {
        Game server = Start();
        // The single firewood file yields one recipe for each log wood it allows, oak then birch,
        // and both keep the file's code and name.
        Assert.Contains("[Event] 2 chopping block recipes loaded, 0 ignored", server.LogLines);
        Assert.Equal(new[]
        {
            "firewood littlethings:recipes/choppingblock/firewood.json: game:log-placed-oak-ud -> 4 game:firewood",
            "firewood littlethings:recipes/choppingblock/firewood.json: game:log-placed-birch-ud -> 4 game:firewood",
        }, Recipes());
    }

    [Fact]
    public void RecipeFilesAsArraysDisabledUnresolvableAllowedVariantsAndNamedOutput()
    {
        // Builds a private copy of the assets in a random temp folder, so the extra recipe files
        // never touch the shared folder that other tests read.
        string assets = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        foreach (string file in Directory.GetFiles(Assets, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(assets, Path.GetRelativePath(Assets, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        string recipes = Path.Combine(assets, "littlethings/recipes/choppingblock");
        // One file holds an array of two recipes. "halves" names its wildcard part "wood", keeps
        // only birch, and puts that value into the output code. "off" is disabled.
        File.WriteAllText(Path.Combine(recipes, "more.json"), """
            [
              { "code": "halves", "ingredient": { "code": "game:log-placed-*-ud", "name": "wood", "allowedVariants": ["birch"] },
                "output": { "code": "game:log-placed-{wood}-ud", "stackSize": 2 } },
              { "code": "off", "enabled": false, "ingredient": { "code": "game:log-placed-oak-ud" }, "output": { "type": "item", "code": "game:firewood" } }
            ]
            """);
        File.WriteAllText(Path.Combine(recipes, "missing.json"),
            """{ "code": "missing", "ingredient": { "code": "game:stick" }, "output": { "code": "game:firewood" } }""");

        Game server = Start(assets: assets);
        // The folder is deleted right after Start, so every later assertion depends only on what
        // was loaded at startup.
        Directory.Delete(assets, true);

        // Three loaded means two firewood plus one birch "halves". The single ignored recipe is
        // the unresolvable stick, while the disabled recipe is counted in neither number.
        Assert.Contains("[Event] 3 chopping block recipes loaded, 1 ignored", server.LogLines);
        Assert.Contains("[Error] Chopping block recipe missing: Cannot resolve ingredient game:stick.", server.LogLines);
        Assert.Equal("halves littlethings:recipes/choppingblock/more.json: game:log-placed-birch-ud -> 2 game:log-placed-birch-ud", Recipes()[2]);
    }

    [Fact]
    public void RecipeSurvivesToBytesAndFromBytes()
    {
        Game server = Start();
        // Index 1 is the birch firewood recipe; the copy must describe exactly like the original,
        // ingredient and output stack included.
        ChoppingBlockRecipe recipe = ChoppingBlockRecipeRegistry.Instance().Recipes[1];
        var stream = new MemoryStream();
        recipe.ToBytes(new BinaryWriter(stream));
        stream.Position = 0;
        var copy = new ChoppingBlockRecipe();
        copy.FromBytes(new BinaryReader(stream), server);
        Assert.Equal(Describe(recipe), Describe(copy));
    }

    [Fact]
    public void LogHeldWithAnAxeForASecondBecomesTheChoppingBlock()
    {
        Game server = Start();
        Place(server, Oak);
        server.Hold(Axe);
        // One and a half seconds with a flint axe is past the one-second threshold, so the oak log
        // becomes the chopping block.
        server.Use(Pos, 1.5f);
        Assert.Equal(ChoppingBlock, server.GetBlock(Pos).Code.ToString());
    }

    /// <summary>
    /// Each case leaves the oak log: an axe held for only 0.9 s, an empty hand, a non-axe item, and
    /// an axe held long enough on claimed land.
    /// </summary>
    [Theory]
    [InlineData(Axe, 0.9f, false)]
    [InlineData(null, 1.5f, false)]
    [InlineData("game:firewood", 1.5f, false)]
    [InlineData(Axe, 1.5f, true)]
    public void LogStaysUnderASecondWithoutAnAxeOrOnClaimedLand(string held, float seconds, bool claimed)
    {
        Game server = Start();
        Place(server, Oak);
        if (claimed) server.Claimed.Add(Pos);
        server.Hold(held);
        server.Use(Pos, seconds);
        Assert.Equal(Oak, server.GetBlock(Pos).Code.ToString());
    }

    [Fact]
    public void MatchingIngredientGoesOnTheChoppingBlock()
    {
        Game server = ChoppingBlockWith(Birch);
        Assert.Equal(Birch, Input(server).Itemstack.Collectible.Code.ToString());
        Assert.Null(Held(server));
    }

    [Fact]
    public void EmptyHandTakesTheIngredientBack()
    {
        Game server = ChoppingBlockWith(Birch);
        server.Use(Pos, 0);
        Assert.True(Input(server).Empty);
        Assert.Equal(Birch, Held(server));
    }

    [Theory]
    [InlineData("game:firewood", null)]
    [InlineData(Birch, Oak)]
    public void ChoppingBlockRefusesANonMatchingItemAndASecondIngredient(string held, string onBlock)
    {
        // Covers firewood, which matches no recipe, offered to an empty block, and birch offered
        // while oak already sits there. In both cases the held item and the block's content stay
        // unchanged.
        Game server = ChoppingBlockWith(onBlock);
        server.Hold(held);
        server.Use(Pos, 0);
        Assert.Equal(held, Held(server));
        Assert.Equal(onBlock, Input(server).Itemstack?.Collectible.Code.ToString());
    }

    [Fact]
    public void AxeChopsTheIngredientIntoTheOutputAndTheBlockStays()
    {
        Game server = ChoppingBlockWith(Oak);
        server.Hold(Axe);
        // Breaking with an axe while an ingredient is on the block chops it: the recipe's output
        // spawns, the axe's durability drops to 49, the slot empties, and the block remains.
        Break(server);
        Assert.Equal(new[] { "4 game:firewood" }, Stacks(server.Spawned));
        Assert.Equal(49, server.Player.ActiveHotbarSlot.Itemstack.Durability);
        Assert.True(Input(server).Empty);
        Assert.Equal(ChoppingBlock, server.GetBlock(Pos).Code.ToString());
    }

    /// <summary>
    /// Without an ingredient, or without an axe, breaking removes the block. The ingredient, if
    /// any, is dropped before the block itself.
    /// </summary>
    [Theory]
    [InlineData(null, Axe, new[] { "1 littlethings:choppingblock" })]
    [InlineData(Oak, null, new[] { "1 game:log-placed-oak-ud", "1 littlethings:choppingblock" })]
    [InlineData(Oak, "game:firewood", new[] { "1 game:log-placed-oak-ud", "1 littlethings:choppingblock" })]
    public void BreakingItEmptyOrWithoutAnAxeDropsTheBlockAndItsContent(string onBlock, string held, string[] drops)
    {
        Game server = ChoppingBlockWith(onBlock);
        server.Hold(held);
        Break(server);
        Assert.Equal(drops, Stacks(server.Spawned));
        Assert.Null(server.GetBlock(Pos));
    }

    [Fact]
    public void PickBlockGivesTheChoppingBlock()
    {
        Game server = ChoppingBlockWith(Oak);
        // Picking gives the bare chopping block even while an oak log sits on it.
        Assert.Equal(new[] { "1 littlethings:choppingblock" }, Stacks(new[] { server.GetBlock(Pos).OnPickBlock(server, Pos) }));
    }

    [Fact]
    public void ClientHelpListsTheIngredientsAndTheAxes()
    {
        // A server game is started before the client, and the client's help then lists the recipe
        // ingredients in recipe order, oak then birch, and the flint axe for chopping.
        Start();
        Game client = Start(EnumAppSide.Client);
        string Help(string code) => string.Join(" | ", client.GetBlock(new AssetLocation(code)).GetPlacedBlockInteractionHelp(client, null, client.Player)
            .Select(h => $"{h.MouseButton} {Lang.Get(h.ActionLangCode)}: {string.Join(", ", h.Itemstacks.Select(s => s.Collectible.Code))}"));
        Assert.Equal("Right Put on the chopping block: game:log-placed-oak-ud, game:log-placed-birch-ud | Left Chop: game:axe-flint", Help(ChoppingBlock));
        Assert.Equal("Right Hold to make a chopping block: game:axe-flint", Help(Oak));
    }

    [Fact]
    public void ClientMeshOfTheIngredientSitsScaledOnTopOfTheBlock()
    {
        Start();
        Game client = Start(EnumAppSide.Client);
        Place(client, ChoppingBlock);
        client.Hold(Oak);
        client.Use(Pos, 0);
        // The stub builds the ingredient mesh as a unit cube with corners at 0 and 1 on each axis.
        float[] xyz = ((BlockEntityDisplay)client.GetBlockEntity(Pos)).meshes[0].xyz;
        var ranges = xyz.Select((v, i) => (v, axis: i % 3)).GroupBy(p => p.axis, p => p.v).Select(a => $"{a.Min()}..{a.Max()}");
        // Cube corners 0 and 1 end up at 0.125 and 0.875 on x and z, which is a width of 0.75
        // centred on 0.5. On y they end up at 0.5 and 1.25, so the item stands the same 0.75 high
        // and starts at half the block's height.
        Assert.Equal(new[] { "0.125..0.875", "0.5..1.25", "0.125..0.875" }, ranges);
    }
}
