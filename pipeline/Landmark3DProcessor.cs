using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace Landmark
{
    /// <summary>
    /// Builds a tile model as the stock ModelProcessor does, and stores its picking data in
    /// Model.Tag: "Vertices" is a flat triangle list of positions and "BoundingSphere" a sphere
    /// around them, both in object space.
    /// </summary>
    [ContentProcessor(DisplayName = "Landmark3DProcessor")]
    public class Landmark3DProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            ModelContent model = base.Process(input, context);
            List<Vector3> vertices = new List<Vector3>();
            FindVertices(input, vertices);

            Dictionary<string, object> tag = new Dictionary<string, object>();
            tag.Add("Vertices", vertices.ToArray());
            tag.Add("BoundingSphere", BoundingSphere.CreateFromPoints(vertices));
            model.Tag = tag;
            return model;
        }

        // Walks the node tree and adds every triangle's three positions, moved through the
        // mesh's absolute transform.
        void FindVertices(NodeContent node, List<Vector3> vertices)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null)
            {
                Matrix absoluteTransform = mesh.AbsoluteTransform;
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    foreach (int index in geometry.Indices)
                    {
                        vertices.Add(Vector3.Transform(geometry.Vertices.Positions[index], absoluteTransform));
                    }
                }
            }
            foreach (NodeContent child in node.Children)
            {
                FindVertices(child, vertices);
            }
        }
    }
}
