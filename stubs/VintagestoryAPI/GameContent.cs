// Stand-in for the Vintage Story game: the Vintagestory.GameContent types that the mod builds on. No renderer: meshes are only vertex positions.
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    public class ItemAxe : Item { }

    public abstract class BlockEntityContainer : BlockEntity
    {
        public abstract InventoryBase Inventory { get; }
        public abstract string InventoryClassName { get; }
    }

    public abstract class BlockEntityDisplay : BlockEntityContainer
    {
        public MeshData[] meshes;

        protected void updateMesh(int index)
        {
            if (Api.Side != EnumAppSide.Client) return;
            meshes[index] = Inventory[index].Empty ? null : new MeshData { xyz = Enumerable.Range(0, 24).Select(i => (float)(i / 3 >> i % 3 & 1)).ToArray() };
            if (meshes[index] != null) translateMesh(meshes[index], index);
        }

        protected virtual void translateMesh(MeshData mesh, int index) { }
    }
}
