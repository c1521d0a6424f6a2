using System;
using System.Collections.Generic;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using PizzaCommander.Helpers;
using PizzaCommander.GraphicsScreen;

namespace PizzaCommander.Graphics
{
    /// <summary>
    /// Base class of the models: a plain mesh with its materials, centred and scaled by the object matrix
    /// </summary>
    public class Model : IDisposable
    {
        #region Static Members

            /// <summary>
            /// Materials loaded so far by all models, shared by their diffuse texture
            /// </summary>
            protected static List<Material> alreadyLoadedMaterials = new List<Material>();

        #endregion

        #region Member Variables

            /// <summary>
            /// Filename of the model
            /// </summary>
            protected string modelFilename = "";

            /// <summary>
            /// Why loading failed, empty if it did not
            /// </summary>
            protected string error = "";

            /// <summary>
            /// Center and radius of the bounding sphere
            /// </summary>
            protected Vector3 objectCenter;
            protected float objectRadius;

            /// <summary>
            /// Moves the model to the origin and scales it to a radius of 1
            /// </summary>
            protected Matrix objectMatrix = Matrix.Identity;

            /// <summary>
            /// Materials of the subsets of D3DMesh
            /// </summary>
            protected Material[] materials;

        #endregion

        #region Properties

            /// <summary>
            /// Plain mesh of this model, null for a frame hierarchy
            /// </summary>
            protected Mesh D3DMesh { get; set; }

            /// <summary>
            /// Valid model
            /// </summary>
            public virtual bool Valid
            {
                get { return D3DMesh != null; }
            }

            /// <summary>
            /// Material of the first subset of this model
            /// </summary>
            public virtual Material FirstMaterial
            {
                get { return materials != null && materials.Length > 0 ? materials[0] : null; }
            }

        #endregion

        #region Methods

            /// <summary>
            /// Is this one of the rocket's model files?
            /// </summary>
            public static bool IsRocketMode(string modelName)
            {
                return StringHelper.ExtractFilename(modelName, false).StartsWith("Rocket", StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Replaces the mesh by a clone with normals if it has none, and by a clone with tangents
            /// if they are asked for and it has none
            /// </summary>
            protected static void GenerateNormalsAndTangentsIfNotPresent(ref Mesh mesh, bool generateTangents)
            {
                if ((mesh.VertexFormat & VertexFormats.Normal) == 0)
                {
                    Mesh meshWithNormals = mesh.Clone(MeshFlags.Managed, mesh.VertexFormat | VertexFormats.Normal,
                        GraphicForm.DirectXDevice);
                    meshWithNormals.ComputeNormals();
                    mesh.Dispose();
                    mesh = meshWithNormals;
                }

                VertexElement[] declaration = mesh.Declaration;
                if (generateTangents &&
                    !Array.Exists(declaration, element => element.DeclarationUsage == DeclarationUsage.Tangent))
                {
                    // The tangent goes behind the other elements, before the end of the declaration
                    VertexElement[] tangentDeclaration = new VertexElement[declaration.Length + 1];
                    Array.Copy(declaration, tangentDeclaration, declaration.Length - 1);
                    tangentDeclaration[declaration.Length - 1] = new VertexElement(0, (short)mesh.NumberBytesPerVertex,
                        DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Tangent, 0);
                    tangentDeclaration[declaration.Length] = VertexElement.VertexDeclarationEnd;
                    Mesh meshWithTangents = mesh.Clone(MeshFlags.Managed, tangentDeclaration, GraphicForm.DirectXDevice);
                    meshWithTangents.ComputeTangent(0, 0, 0, 0);
                    mesh.Dispose();
                    mesh = meshWithTangents;
                }
            }

            /// <summary>
            /// Calculates the object matrix from the center and radius of the bounding sphere
            /// </summary>
            protected void CalcObjectMatrix()
            {
                objectMatrix = Matrix.Translation(-objectCenter.X, -objectCenter.Y, -objectCenter.Z) *
                    Matrix.Scaling(1.0f / objectRadius, 1.0f / objectRadius, 1.0f / objectRadius);
            }

            /// <summary>
            /// Renders the plain mesh
            /// </summary>
            /// <param name="renderMatrix">Matrix to influence world rendering position matrix</param>
            public virtual void Render(Matrix renderMatrix)
            {
                GraphicForm.WorldMatrix = objectMatrix * renderMatrix;
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i].SelectWithoutShader();
                    D3DMesh.DrawSubset(i);
                }
            }

            /// <summary>
            /// Frees the plain mesh
            /// </summary>
            public virtual void Dispose()
            {
                if (D3DMesh != null)
                    D3DMesh.Dispose();
            }

        #endregion
    }
}
