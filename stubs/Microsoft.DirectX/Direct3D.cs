// Stand-in for Managed DirectX 1.1 (namespace Microsoft.DirectX.Direct3D), which loads only on Windows.
// A plain renderer that draws nothing: the device keeps the state set on it, DrawSubset writes a line
// to the console. The frame hierarchy, its meshes and their vertex layouts are kept for real; the
// vertex values beside the positions (normals, tangents, texture coordinates) are not.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum VertexFormats { None = 0, Position = 1, Normal = 2, Texture1 = 4 }
    public enum MeshFlags { Managed }
    public enum DeclarationType { Float2, Float3, Unused }
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage { Position, Normal, TextureCoordinate, Tangent }
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    public enum ShaderFlags { None }

    /// <summary>
    /// One element of a vertex declaration
    /// </summary>
    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd =
            new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

        public short Stream, Offset;
        public DeclarationType DeclarationType;
        public DeclarationMethod DeclarationMethod;
        public DeclarationUsage DeclarationUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod,
            DeclarationUsage declUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            DeclarationType = declType;
            DeclarationMethod = declMethod;
            DeclarationUsage = declUsage;
            UsageIndex = usageIndex;
        }
    }

    /// <summary>
    /// Colours of a material
    /// </summary>
    public struct Material
    {
        public Color Diffuse, Specular, Emissive;
        public float SpecularSharpness;
    }

    /// <summary>
    /// Material of a mesh as loaded from a file
    /// </summary>
    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    /// <summary>
    /// Default value of an effect parameter
    /// </summary>
    public struct EffectDefault
    {
        public string ParameterName;
        public object Data;
    }

    /// <summary>
    /// Effect file and parameter defaults of a material as loaded from a file
    /// </summary>
    public struct EffectInstance
    {
        public string EffectFilename;
        internal EffectDefault[] defaults;

        public EffectDefault[] GetDefaults()
        {
            return defaults ?? new EffectDefault[0];
        }
    }

    /// <summary>
    /// Skinning of a mesh; the loader never creates one
    /// </summary>
    public class SkinInformation
    {
    }

    /// <summary>
    /// Texture resource; the stand-in keeps no pixels
    /// </summary>
    public class Texture
    {
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            if (!File.Exists(srcFile))
                throw new FileNotFoundException("Texture file not found: " + srcFile, srcFile);
            return new Texture();
        }
    }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
    }

    public class Transforms
    {
        public Matrix World { get; set; }
    }

    /// <summary>
    /// Rendering device; keeps the world transform, material and textures set on it
    /// </summary>
    public class Device
    {
        private Texture[] textures = new Texture[8];

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters)
        {
            Transform = new Transforms();
        }

        public Transforms Transform { get; private set; }

        public Material Material { get; set; }

        public void SetTexture(int stage, Texture texture)
        {
            textures[stage] = texture;
        }

        public Texture GetTexture(int stage)
        {
            return textures[stage];
        }
    }

    public class Include
    {
    }

    public class EffectPool
    {
    }

    /// <summary>
    /// Effect loaded from an .fx file; its text is not compiled, the values set on it are kept
    /// </summary>
    public class Effect
    {
        private Dictionary<string, Matrix> matrices = new Dictionary<string, Matrix>();

        public static Effect FromFile(Device device, string sourceDataFile, Include includeFile, ShaderFlags flags, EffectPool pool)
        {
            if (!File.Exists(sourceDataFile))
                throw new FileNotFoundException("Effect file not found: " + sourceDataFile, sourceDataFile);
            return new Effect();
        }

        public void SetValue(string parameter, Matrix value)
        {
            matrices[parameter] = value;
        }

        public Matrix GetValueMatrix(string parameter)
        {
            return matrices[parameter];
        }

        public void CommitChanges()
        {
        }
    }

    /// <summary>
    /// Triangle mesh: positions, triangles, the subset (attribute) of each triangle and the vertex layout
    /// </summary>
    public class Mesh : IDisposable
    {
        private static readonly VertexFormats[] formats = { VertexFormats.Position, VertexFormats.Normal, VertexFormats.Texture1 };
        private static readonly DeclarationUsage[] usages =
            { DeclarationUsage.Position, DeclarationUsage.Normal, DeclarationUsage.TextureCoordinate };
        private static readonly DeclarationType[] types = { DeclarationType.Float3, DeclarationType.Float3, DeclarationType.Float2 };

        private VertexElement[] declaration;
        private int[] indices, attributes;

        internal Mesh(Vector3[] setPositions, int[] setIndices, int[] setAttributes, VertexElement[] setDeclaration)
        {
            Positions = setPositions;
            indices = setIndices;
            attributes = setAttributes;
            declaration = setDeclaration;
        }

        internal Vector3[] Positions { get; private set; }

        public bool Disposed { get; private set; }

        public VertexElement[] Declaration
        {
            get { return (VertexElement[])declaration.Clone(); }
        }

        public VertexFormats VertexFormat
        {
            get
            {
                VertexFormats format = VertexFormats.None;
                foreach (VertexElement element in declaration)
                {
                    int i = Array.IndexOf(usages, element.DeclarationUsage);
                    if (i >= 0 && element.Stream != 255)
                        format |= formats[i];
                }
                return format;
            }
        }

        public int NumberBytesPerVertex
        {
            get { return declaration.Sum(e => SizeOf(e.DeclarationType)); }
        }

        private static short SizeOf(DeclarationType type)
        {
            return (short)(type == DeclarationType.Float3 ? 12 : type == DeclarationType.Float2 ? 8 : 0);
        }

        internal static VertexElement[] DeclaratorFromFormat(VertexFormats format)
        {
            List<VertexElement> elements = new List<VertexElement>();
            short offset = 0;
            for (int i = 0; i < formats.Length; i++)
            {
                if ((format & formats[i]) == 0)
                    continue;
                elements.Add(new VertexElement(0, offset, types[i], DeclarationMethod.Default, usages[i], 0));
                offset += SizeOf(types[i]);
            }
            elements.Add(VertexElement.VertexDeclarationEnd);
            return elements.ToArray();
        }

        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            return Clone(options, DeclaratorFromFormat(vertexFormat), device);
        }

        public Mesh Clone(MeshFlags options, VertexElement[] declaration, Device device)
        {
            return new Mesh(Positions, indices, attributes, declaration);
        }

        /// <summary>
        /// The stand-in keeps no normal values
        /// </summary>
        public void ComputeNormals()
        {
        }

        /// <summary>
        /// The stand-in keeps no tangent values
        /// </summary>
        public void ComputeTangent(int texStage, int tangentIndex, int binormIndex, int wrap)
        {
        }

        public void DrawSubset(int attributeID)
        {
            Console.WriteLine("DrawSubset " + attributeID + ": " + attributes.Count(a => a == attributeID) + " triangles");
        }

        public void Dispose()
        {
            Disposed = true;
        }

        public static AnimationRootFrame LoadHierarchyFromFile(string filename, MeshFlags options, Device device,
            AllocateHierarchy allocHierarchy, object userDataLoader)
        {
            return XFileLoader.Load(filename, allocHierarchy);
        }
    }

    public struct MeshData
    {
        public Mesh Mesh { get; set; }
    }

    /// <summary>
    /// Mesh of a frame with its materials; further ones hang on by NextContainer
    /// </summary>
    public class MeshContainer
    {
        internal ExtendedMaterial[] materials;
        internal EffectInstance[] effectInstances;
        internal GraphicsStream adjacency;

        public string Name { get; set; }
        public MeshData MeshData { get; set; }
        public SkinInformation SkinInformation { get; set; }
        public MeshContainer NextContainer { get; set; }

        public void SetMaterials(ExtendedMaterial[] value)
        {
            materials = value;
        }

        public void SetEffectInstances(EffectInstance[] value)
        {
            effectInstances = value;
        }

        public void SetAdjacency(GraphicsStream value)
        {
            adjacency = value;
        }
    }

    /// <summary>
    /// Creates the frames and mesh containers of a loaded hierarchy
    /// </summary>
    public abstract class AllocateHierarchy
    {
        public abstract Frame CreateFrame(string name);

        public abstract MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials,
            EffectInstance[] effectInstances, GraphicsStream adjacency, SkinInformation skinInfo);
    }

    /// <summary>
    /// Node of a frame hierarchy
    /// </summary>
    public class Frame
    {
        public Frame()
        {
            TransformationMatrix = Matrix.Identity;
        }

        public string Name { get; set; }
        public Matrix TransformationMatrix { get; set; }
        public Frame FrameFirstChild { get; set; }
        public Frame FrameSibling { get; set; }
        public MeshContainer MeshContainer { get; set; }

        /// <summary>
        /// Calls the action on every mesh of the hierarchy with its frame's combined matrix
        /// </summary>
        private static void ForEachMesh(Frame frame, Matrix parentMatrix, Action<Mesh, Matrix> action)
        {
            Matrix matrix = frame.TransformationMatrix * parentMatrix;
            for (MeshContainer container = frame.MeshContainer; container != null; container = container.NextContainer)
                if (container.MeshData.Mesh != null)
                    action(container.MeshData.Mesh, matrix);
            if (frame.FrameSibling != null)
                ForEachMesh(frame.FrameSibling, parentMatrix, action);
            if (frame.FrameFirstChild != null)
                ForEachMesh(frame.FrameFirstChild, matrix, action);
        }

        public static float CalculateBoundingSphere(Frame frameRoot, out Vector3 objectCenter)
        {
            List<Vector3> points = new List<Vector3>();
            ForEachMesh(frameRoot, Matrix.Identity,
                (mesh, matrix) => points.AddRange(mesh.Positions.Select(p => Vector3.TransformCoordinate(p, matrix))));
            objectCenter = new Vector3();
            if (points.Count == 0)
                return 0;
            objectCenter = new Vector3(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
            Vector3 center = objectCenter;
            return (float)points.Max(p => Math.Sqrt((p.X - center.X) * (p.X - center.X) +
                (p.Y - center.Y) * (p.Y - center.Y) + (p.Z - center.Z) * (p.Z - center.Z)));
        }

        public static void Destroy(Frame frameRoot, AllocateHierarchy allocator)
        {
            ForEachMesh(frameRoot, Matrix.Identity, (mesh, matrix) => mesh.Dispose());
        }
    }

    public struct AnimationRootFrame
    {
        public Frame FrameHierarchy { get; set; }
        public AnimationController AnimationController { get; set; }
    }
}
