// Stand-in for the .x loader of Managed DirectX 1.1, which loads only on Windows. It reads the text
// format (xof 0303txt): frames, meshes, materials, effect instances and the first animation set.
// Binary .x files are not read; templates and data objects it does not know are skipped.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Data object of a .x file; a reference {Name} has no type
    /// </summary>
    internal class XNode
    {
        public string Type, Name;
        public List<string> Values = new List<string>();
        public List<XNode> Children = new List<XNode>();

        public XNode Child(string type)
        {
            return Children.Find(c => c.Type == type);
        }

        public float Float(int index)
        {
            return float.Parse(Values[index], CultureInfo.InvariantCulture);
        }

        public int Int(int index)
        {
            return (int)Float(index);
        }

        public Matrix Matrix(int index)
        {
            return Microsoft.DirectX.Matrix.FromArray(Enumerable.Range(index, 16).Select(Float).ToArray());
        }

        public Color Color(int index, bool alpha)
        {
            Func<int, int> channel = i => (int)(Math.Min(1, Math.Max(0, Float(index + i))) * 255);
            return System.Drawing.Color.FromArgb(alpha ? channel(3) : 255, channel(0), channel(1), channel(2));
        }
    }

    internal static class XFileLoader
    {
        /// <summary>
        /// Reads the data objects of a body up to its closing brace
        /// </summary>
        private static void ReadBody(List<string> tokens, ref int pos, XNode node)
        {
            while (pos < tokens.Count && tokens[pos] != "}")
            {
                string token = tokens[pos++];
                if (token == "{")
                {
                    node.Children.Add(new XNode { Name = tokens[pos] });
                    pos += 2;
                }
                else if (token == "template")
                {
                    while (tokens[pos++] != "}")
                    {
                    }
                }
                else if (char.IsLetter(token[0]) || token[0] == '_')
                {
                    XNode child = new XNode { Type = token };
                    if (tokens[pos] != "{")
                        child.Name = tokens[pos++];
                    pos++;
                    ReadBody(tokens, ref pos, child);
                    pos++;
                    node.Children.Add(child);
                }
                else
                    node.Values.Add(token.Trim('"'));
            }
        }

        public static AnimationRootFrame Load(string filename, AllocateHierarchy allocate)
        {
            string text = File.ReadAllText(filename);
            if (!text.StartsWith("xof ") || text.Substring(8, 3) != "txt")
                throw new NotSupportedException("Only text .x files can be read: " + filename);
            text = Regex.Replace(text.Substring(16), "(//|#).*", "");
            List<string> tokens = Regex.Matches(text, "\"[^\"]*\"|[{}]|[^\\s{};,\"]+").Cast<Match>().Select(m => m.Value).ToList();
            XNode file = new XNode();
            int pos = 0;
            ReadBody(tokens, ref pos, file);

            Dictionary<string, XNode> materials = file.Children.Where(c => c.Type == "Material" && c.Name != null)
                .ToDictionary(c => c.Name);
            Dictionary<string, Frame> frames = new Dictionary<string, Frame>();
            AnimationRootFrame result = new AnimationRootFrame();
            result.FrameHierarchy = ReadFrames(file, allocate, materials, frames);

            XNode ticksPerSecond = file.Child("AnimTicksPerSecond");
            XNode set = file.Child("AnimationSet");
            if (set != null)
            {
                AnimationController controller = new AnimationController(ticksPerSecond != null ? ticksPerSecond.Float(0) : 4800);
                foreach (XNode animation in set.Children.Where(c => c.Type == "Animation"))
                {
                    XNode frame = animation.Children.Find(c => c.Type == null);
                    // Only matrix keys (key type 4) are taken and other key types are skipped,
                    // while the real loader also builds animations from rotation, scale and
                    // position keys (types 0, 1 and 2).
                    XNode key = animation.Children.Find(c => c.Type == "AnimationKey" && c.Int(0) == 4);
                    if (frame == null || key == null || !frames.ContainsKey(frame.Name))
                        continue;
                    // Each matrix key is its tick, the count 16 and the 16 values
                    int count = key.Int(1);
                    controller.AddAnimation(frames[frame.Name],
                        Enumerable.Range(0, count).Select(k => (double)key.Float(2 + k * 18)).ToArray(),
                        Enumerable.Range(0, count).Select(k => key.Matrix(4 + k * 18)).ToArray());
                }
                result.AnimationController = controller;
            }
            return result;
        }

        /// <summary>
        /// Reads the frames in a body, linked as siblings in file order; returns the first
        /// </summary>
        private static Frame ReadFrames(XNode parent, AllocateHierarchy allocate, Dictionary<string, XNode> materials,
            Dictionary<string, Frame> frames)
        {
            Frame first = null, last = null;
            foreach (XNode node in parent.Children.Where(c => c.Type == "Frame"))
            {
                Frame frame = allocate.CreateFrame(node.Name);
                if (node.Name != null)
                    frames[node.Name] = frame;
                ReadFrame(node, frame, allocate, materials);
                frame.FrameFirstChild = ReadFrames(node, allocate, materials, frames);
                if (last == null)
                    first = frame;
                else
                    last.FrameSibling = frame;
                last = frame;
            }
            return first;
        }

        private static void ReadFrame(XNode node, Frame frame, AllocateHierarchy allocate, Dictionary<string, XNode> materials)
        {
            foreach (XNode child in node.Children)
            {
                if (child.Type == "FrameTransformMatrix")
                    frame.TransformationMatrix = child.Matrix(0);
                else if (child.Type == "Mesh")
                {
                    MeshContainer container = ReadMesh(child, allocate, materials);
                    if (frame.MeshContainer == null)
                        frame.MeshContainer = container;
                    else
                    {
                        MeshContainer tail = frame.MeshContainer;
                        while (tail.NextContainer != null)
                            tail = tail.NextContainer;
                        tail.NextContainer = container;
                    }
                }
            }
        }

        private static MeshContainer ReadMesh(XNode node, AllocateHierarchy allocate, Dictionary<string, XNode> materials)
        {
            int vertexCount = node.Int(0);
            Vector3[] positions = Enumerable.Range(0, vertexCount)
                .Select(v => new Vector3(node.Float(1 + v * 3), node.Float(2 + v * 3), node.Float(3 + v * 3))).ToArray();
            XNode list = node.Child("MeshMaterialList");
            List<int> indices = new List<int>(), attributes = new List<int>();
            int at = 1 + vertexCount * 3, faceCount = node.Int(at++);
            for (int face = 0; face < faceCount; face++)
            {
                // A polygon is split into a fan of triangles, each with the material of the face
                int corners = node.Int(at);
                for (int k = 1; k < corners - 1; k++)
                {
                    indices.AddRange(new[] { node.Int(at + 1), node.Int(at + 1 + k), node.Int(at + 2 + k) });
                    attributes.Add(list != null ? list.Int(2 + Math.Min(face, list.Int(1) - 1)) : 0);
                }
                at += corners + 1;
            }

            XNode[] materialNodes = list == null ? new XNode[0] : list.Children
                .Where(c => c.Type == null || c.Type == "Material").Select(c => c.Type == null ? materials[c.Name] : c).ToArray();
            ExtendedMaterial[] extendedMaterials = new ExtendedMaterial[materialNodes.Length];
            EffectInstance[] effectInstances = new EffectInstance[materialNodes.Length];
            for (int i = 0; i < materialNodes.Length; i++)
            {
                XNode material = materialNodes[i], texture = material.Child("TextureFilename"), effect = material.Child("EffectInstance");
                extendedMaterials[i].Material3D = new Material { Diffuse = material.Color(0, true), SpecularSharpness = material.Float(4),
                    Specular = material.Color(5, false), Emissive = material.Color(8, false) };
                extendedMaterials[i].TextureFilename = texture != null ? texture.Values[0] : null;
                if (effect == null)
                    continue;
                effectInstances[i].EffectFilename = effect.Values[0];
                effectInstances[i].defaults = effect.Children.Where(c => c.Type == "EffectParamString")
                    .Select(c => new EffectDefault { ParameterName = c.Values[0], Data = c.Values[1] }).ToArray();
            }

            // Adjacency: for each edge of each triangle the triangle that shares it, or -1
            int[] adjacency = new int[indices.Count];
            Dictionary<long, int> openEdges = new Dictionary<long, int>();
            for (int slot = 0; slot < indices.Count; slot++)
            {
                int a = indices[slot], b = indices[slot / 3 * 3 + (slot + 1) % 3], other;
                long edge = (long)Math.Min(a, b) << 32 | (uint)Math.Max(a, b);
                adjacency[slot] = -1;
                if (openEdges.TryGetValue(edge, out other))
                {
                    adjacency[slot] = other / 3;
                    adjacency[other] = slot / 3;
                    openEdges.Remove(edge);
                }
                else
                    openEdges[edge] = slot;
            }
            byte[] adjacencyBytes = new byte[adjacency.Length * 4];
            Buffer.BlockCopy(adjacency, 0, adjacencyBytes, 0, adjacencyBytes.Length);

            // Normals and texture coordinates only add their flags to the vertex format, and their
            // values are never read into the mesh. The real loader fills them into the vertex
            // buffer.
            VertexFormats format = VertexFormats.Position |
                (node.Child("MeshNormals") != null ? VertexFormats.Normal : VertexFormats.None) |
                (node.Child("MeshTextureCoords") != null ? VertexFormats.Texture1 : VertexFormats.None);
            MeshData meshData = new MeshData();
            meshData.Mesh = new Mesh(positions, indices.ToArray(), attributes.ToArray(), Mesh.DeclaratorFromFormat(format));
            // Skin information is always passed as null here, while the real loader hands over
            // skin data for meshes that have skin weights.
            return allocate.CreateMeshContainer(node.Name, meshData, extendedMaterials, effectInstances,
                new GraphicsStream(adjacencyBytes), null);
        }
    }
}
