using System.IO;
using Assimp.Unmanaged;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace Landmark
{
    /// <summary>
    /// The stock FbxImporter, run on the assimp library that ships beside this assembly: the one
    /// in the content tool needs a newer C library than some Linux systems have.
    /// </summary>
    [ContentImporter(".obj", DisplayName = "Tile Importer", DefaultProcessor = "Landmark3DProcessor")]
    public class TileImporter : ContentImporter<NodeContent>
    {
        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            if (!AssimpLibrary.Instance.IsLibraryLoaded)
            {
                string folder = Path.GetDirectoryName(typeof(TileImporter).Assembly.Location);
                AssimpLibrary.Instance.LoadLibrary(Path.Combine(folder, "libassimp.so"));
            }
            return new FbxImporter().Import(filename, context);
        }
    }
}
