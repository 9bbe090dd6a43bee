// The game's part: starts a server side and a client side with the mod on the output's assets, then applies a player's commands.
using System.Globalization;
using LittleThings;
using Vintagestory;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

string assets = Path.Combine(AppContext.BaseDirectory, "assets");
// Both sides load the same assets and the assembly that holds BlockChoppingBlock; every command
// below acts on the server side, and the client side is used only for help text.
using var server = new Game(EnumAppSide.Server, assets, typeof(BlockChoppingBlock).Assembly);
using var client = new Game(EnumAppSide.Client, assets, typeof(BlockChoppingBlock).Assembly);
// Only the server's log is printed, once, after both sides have loaded.
server.LogLines.ForEach(Console.WriteLine);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + line);
    // Words 1 to 3 give a position for any command of four or more words except help, e.g. "use 1
    // 2 3 0.5" gives position 1 2 3; shorter commands leave pos null, and int.Parse throws
    // FormatException on a non-integer coordinate.
    BlockPos pos = words.Length >= 4 && words[0] != "help" ? new BlockPos(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3])) : null;
    switch (words[0])
    {
        // With no second word, ElementAtOrDefault gives null, so the hand is emptied.
        case "hold": server.Hold(words.ElementAtOrDefault(1)); break;
        case "place": server.SetBlock(server.GetBlock(new AssetLocation(words[4])).BlockId, pos); break;
        // Without a fifth word the use lasts 0 seconds; the invariant culture makes "0.5" parse
        // the same in every locale.
        case "use": server.Use(pos, words.Length > 4 ? float.Parse(words[4], CultureInfo.InvariantCulture) : 0); break;
        case "break": server.GetBlock(pos).OnBlockBroken(server, pos, server.Player); break;
        case "pick": Console.WriteLine("picked: " + Describe(server.GetBlock(pos).OnPickBlock(server, pos))); break;
        case "help":
            foreach (var help in client.GetBlock(new AssetLocation(words[1])).GetPlacedBlockInteractionHelp(client, null, client.Player))
            {
                Console.WriteLine($"{help.MouseButton} click: {Lang.Get(help.ActionLangCode)} [{string.Join(", ", help.Itemstacks.Select(s => s.Collectible.Code))}]");
            }
            break;
        // continue skips the state printout below, so an unknown command prints only this list.
        default: Console.WriteLine("commands: hold, place, use, break, pick, help"); continue;
    }
    if (pos != null) Console.WriteLine($"block at {pos.X} {pos.Y} {pos.Z}: {server.GetBlock(pos)?.Code.ToString() ?? "air"}");
    Console.WriteLine("held: " + Describe(server.Player.ActiveHotbarSlot.Itemstack));
    Console.WriteLine("spawned: " + (server.Spawned.Count == 0 ? "nothing" : string.Join(", ", server.Spawned.Select(Describe))));
    // Clearing Spawned makes each command list only the stacks it caused.
    server.Spawned.Clear();
}

// Durability is shown only when the collectible's maximum durability is positive, e.g. a single
// stack with 40 left reads "1 <code> (durability 40)".
static string Describe(ItemStack stack) =>
    stack == null ? "nothing" : $"{stack.StackSize} {stack.Collectible.Code}" + (stack.Collectible.Durability > 0 ? $" (durability {stack.Durability})" : "");
