using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using PizzaCommander.Helpers;
using PizzaCommander.GraphicsScreen;
using PizzaCommander.Shaders;

namespace PizzaCommander.Graphics
{
    /// <summary>
    /// This class represents an animated model
    /// </summary>
    public class AnimatedModel : Model
    {
        #region Static Members

            /// <summary>
            /// Name of the current loading model
            /// </summary>
            private static string currentLoadingModelName = "";

        #endregion

        #region Member Variables

            /// <summary>
            /// Current animation time
            /// </summary>
            private float currentAnimationTime;

            /// <summary>
            /// Animation root frame
            /// </summary>
            private AnimationRootFrame rootFrame;

        #endregion

        #region Properties

            /// <summary>
            /// Valid model
            /// </summary>
            /// <returns>returns true if this model is valid, that means it contains a mesh or a hierarchy</returns>
            public override bool Valid
            {
                get
                {
                    // Valid is true if either a frame hierarchy or a plain mesh is present, so
                    // Render and Dispose have to handle the case where there is no hierarchy and
                    // D3DMesh is set.
                    return rootFrame.FrameHierarchy != null || D3DMesh != null;
                }
            }

            /// <summary>
            /// Material of the first subset of this model
            /// </summary>
            public override Material FirstMaterial
            {
                get
                {
                    if (rootFrame.FrameHierarchy == null)
                    {
                        Log.Write("Can't get first material, frame is not loaded!");
                        return null;
                    }
                    // Only the chain of first children is searched, and siblings are skipped. A
                    // mesh container that hangs off a sibling frame is never found, and the result
                    // is then null.
                    Frame frame;
                    // Search the mesh container with a lovely graph search algorithm
                    frame = rootFrame.FrameHierarchy;
                    CustomMeshContainer mesh = frame.MeshContainer as CustomMeshContainer;
                    while (mesh == null && frame.FrameFirstChild != null)
                    {
                        mesh = frame.FrameFirstChild.MeshContainer as CustomMeshContainer;
                        frame = frame.FrameFirstChild;
                    }
                    if (mesh != null &&
                        mesh.Materials != null &&
                        mesh.Materials.Length > 0)
                    {
                        return mesh.Materials[0];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Get first frame
            /// </summary>
            public Frame FirstFrame
            {
                get { return rootFrame.FrameHierarchy; }
            }

            /// <summary>
            /// Custom mesh container of first frame
            /// </summary>
            public CustomMeshContainer FirstCustomMeshContainer
            {
                // FirstFrame is null if the hierarchy failed to load, and this then throws. It
                // also returns null if the root frame has no CustomMeshContainer of its own.
                get { return FirstFrame.MeshContainer as CustomMeshContainer; }
            }

        #endregion

        #region CustomFrame

        /// <summary>
        /// Custom frame to keep track of the transformation matrix
        /// </summary>
        public class CustomFrame : Frame
        {
            /// <summary>
            /// Create new animation frame
            /// </summary>
            public CustomFrame()
            {
            }

            /// <summary>
            /// Create new animation frame with a predefined name
            /// </summary>
            /// <param name="setName">Name of this frame</param>
            public CustomFrame(string setName)
            {
                Name = setName;
            }
        }
        #endregion

        #region CustomAllocateHierarchy

        /// <summary>
        /// Implementation of AllocateHierarchy to create new frames and mesh containers
        /// </summary>
        public class CustomAllocateHierarchy : AllocateHierarchy
        {
            /// <summary>
            /// Create new custom allocate hierarchy
            /// </summary>
            public CustomAllocateHierarchy()
            {
            }

            /// <summary>
            /// Create a frame
            /// </summary>
            /// <param name="name">Name of the frame</param>
            /// <returns>New frame</returns>
            public override Frame CreateFrame(string name)
            {
                return new CustomFrame(name);
            }

            /// <summary>
            /// Create mesh container.
            /// Loads material, your own implementation can do some optimizations here
            /// </summary>
            /// <returns>New mesh container with the needed data</returns>
            public override MeshContainer CreateMeshContainer(string name, MeshData meshData, ExtendedMaterial[] materials,
                EffectInstance[] effectInstances, GraphicsStream adjacency, SkinInformation skinInfo)
            {
                return new CustomMeshContainer(name, meshData, materials,
                    effectInstances, adjacency, skinInfo);
            }
        }

        #endregion

        #region CustomMeshContainer

        /// <summary>
        /// Simple implementation of a mesh container which stores the materials of its subsets
        /// </summary>
        public class CustomMeshContainer : MeshContainer
        {
            /// <summary>
            /// Materials
            /// </summary>
            private Material[] materials;

            /// <summary>
            /// Matrices to all frames
            /// </summary>
            private Frame[] frameMatrices;

            /// <summary>
            /// Number of attributes
            /// </summary>
            private int numberOfAttributes;

            /// <summary>
            /// Create mesh container.
            /// Loads material, your own implementation can do some optimizations here
            /// </summary>
            public CustomMeshContainer(string setName, MeshData setMeshData, ExtendedMaterial[] setMaterials,
                EffectInstance[] setEffectInstances, GraphicsStream setAdjacency, SkinInformation setSkinInfo)
            {
                // A mesh with no vertex format is left as an empty container. Materials stays
                // null, and the draw loops check for that before indexing.
                if (setMeshData.Mesh == null ||
                    setMeshData.Mesh.VertexFormat == VertexFormats.None)
                    return;

                try
                {
                    // Set variables
                    Name = setName;
                    SetMaterials(setMaterials);
                    SetEffectInstances(setEffectInstances);
                    SetAdjacency(setAdjacency);
                    SkinInformation = setSkinInfo;

                    // The materials array has one entry per material from the file, so entry i
                    // matches subset i of the mesh. The draw loops depend on this when they call
                    // DrawSubset(i).
                    materials = new Material[setMaterials.Length];
                    numberOfAttributes = setMaterials.Length;
                    for(int i = 0; i < setMaterials.Length; i++)
                    {
						// The default texture name comes from the material's texture filename,
						// with the path removed. A diffuseTexture default in the effect instance
						// overrides it.
						String textureName = StringHelper.ExtractFilename(setMaterials[i].TextureFilename,false);
                        // Concept of effect instances: A given Direct3D™ effect (.fx) can have
                        // multiple fx parameters. The effect instance stores the filenames of
                        // these fx parameters. In the example code, we only support texture, so
                        // the effect instance for each material can contain up to one parameter
                        // consisting of a .dds file. 
                        if (setEffectInstances != null
                            && i < setEffectInstances.Length
                            && !string.IsNullOrEmpty(setEffectInstances[i].EffectFilename))
                        {
                            EffectDefault[] effectDefaults = setEffectInstances[i].GetDefaults();
                            foreach (EffectDefault defaultParameter in effectDefaults)
                            {
                                // Only a parameter named diffuseTexture whose data is a string
                                // changes the texture name. Any other parameter, or a non-string
                                // value, is ignored.
                                if (StringHelper.Compare(defaultParameter.ParameterName, "diffuseTexture"))
                                {
                                    object data = defaultParameter.Data; // Filename of texture:
                                    if (data != null && data.GetType() == typeof(string))
                                    {
                                        textureName = StringHelper.ExtractFilename((string)data, false);
                                    }
                                }
                            }
                        }
                        // Check if texture is already loaded
                        foreach (Material material in Model.alreadyLoadedMaterials )
                        {
                            // Materials are shared by comparing diffuse texture file names without
                            // their paths. Two materials with the same texture therefore become
                            // one Material, even if their other settings differ.
                            if (material.diffuseTexture != null && StringHelper.Compare(StringHelper.ExtractFilename(material.diffuseTexture.Filename,false), textureName))
                            { // Use same texture to save memory
                                materials[i] = material;
                                break;
                            }
                        }
                        // If no loaded material matched, a new one is built and added to the
                        // shared list, so later containers with the same texture reuse it.
                        if (materials[i] == null)
                        {
                            // load material normally
                            if (setEffectInstances != null
                                && i < setEffectInstances.Length
                                && !string.IsNullOrEmpty(setEffectInstances[i].EffectFilename)) // load as effect if the x file explicitly denotes one
                            {
                                materials[i] = new Material(setEffectInstances[i],setMaterials[i]);
                            }
                            // If there is no effect instance for this index, or it has no effect
                            // filename, the plain material constructor is used.
                            if (materials[i] == null) // otherwise use normal location
                            {
                                materials[i] = new Material(setMaterials[i]);
                            }
							
                            // The material is added to the static shared list, which is also used
                            // by the other models.
                            Model.alreadyLoadedMaterials.Add(materials[i]);
                        }
                    }

                    // Are normals and tangents missing?
                    Mesh mesh = setMeshData.Mesh;
                    // currentLoadingModelName is the static name set by the AnimatedModel
                    // constructor just before the hierarchy loads. Its value decides the second
                    // argument of GenerateNormalsAndTangentsIfNotPresent. The name is not per
                    // instance, so two models loading at the same time would share it.
                    GenerateNormalsAndTangentsIfNotPresent(ref mesh, !Model.IsRocketMode(currentLoadingModelName));
                    // GenerateNormalsAndTangentsIfNotPresent takes the mesh by ref and may replace
                    // it, so the result is stored back into the MeshData struct before MeshData is
                    // assigned below.
                    setMeshData.Mesh = mesh;

                    // Set mesh data, must be after all other stuff, otherwise optimization would be lost
                    MeshData = setMeshData;
                }
                catch (Exception ex)
                {
                    // The exception is logged. The container stays in the hierarchy without
                    // materials, so the draw loops skip it, as MeshData may not be set.
                    materials = null;
                    Log.Write("Failed to load the animated model meshes: " + ex.ToString());
                }
            }

            /// <summary>
            /// Materials
            /// </summary>
            public Material[] Materials
            {
                get { return materials; }
            }

            /// <summary>
            /// Frame matrices
            /// </summary>
            public Frame[] FrameMatrices
            {
                get
                {
                    return frameMatrices;
                }
                set
                {
                    frameMatrices = value;
                }
            }

            /// <summary>
            /// Number of attributes contained in this mesh
            /// </summary>
            public int NumberOfAttributes
            {
                get
                {
                    return numberOfAttributes;
                }
            }
        }

        #endregion

        #region Public Methods

            /// <summary>
            /// Load animation model
            /// </summary>
            /// <param name="setFilename">Filename of animated model to load.</param>
            public AnimatedModel(string setFilename)
            {
                // A name with no extension gets ".x" added. For example, "Rocket" loads "Rocket.x"
                // from the models directory.
                if(StringHelper.GetExtension(setFilename).Length == 0)
                    setFilename += ".x";

                modelFilename = setFilename;
                string modelFullname = Path.Combine(Directories.ModelsDirectory, modelFilename);

                if(!File.Exists(modelFullname))
                {
                    // After this early return, rootFrame keeps its default value, and Valid,
                    // Render and Dispose then read its empty FrameHierarchy.
                    error = "File " + modelFilename + " does not exists!";
                    Log.Write("Failed to load animated model: " + error);
                    return;
                }
                try
                {
                    // This must be set before LoadHierarchyFromFile, because the
                    // CustomMeshContainer constructors run during that call and read it.
                    currentLoadingModelName = modelFilename;
                    rootFrame = Mesh.LoadHierarchyFromFile(modelFullname, MeshFlags.Managed, GraphicForm.DirectXDevice,
                        new CustomAllocateHierarchy(), null);
                
                    // A radius of zero would give a degenerate object matrix, so it is raised to
                    // 0.01 below.
                    objectRadius = Frame.CalculateBoundingSphere(rootFrame.FrameHierarchy, out objectCenter);
                    // Make sure we don't have zero values
                    if(objectRadius == 0.0f)
                        objectRadius = 0.01f;
                    CalcObjectMatrix();
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    Log.Write("Failed to load animated model " + modelFilename + ", can't display model! Error: " + ex.ToString());
                }
            }

            /// <summary>
            /// Dispose the mesh or the frame hierarchy and animation controller
            /// </summary>
            public override void Dispose()
            {
                // A model that holds a plain D3DMesh is freed by the base class, and its hierarchy
                // is not touched.
                if (D3DMesh != null)
                {
                    base.Dispose();
                    return;
                }
                if (rootFrame.FrameHierarchy != null)
                    Frame.Destroy(rootFrame.FrameHierarchy, new CustomAllocateHierarchy());
                if (rootFrame.AnimationController != null)
                    rootFrame.AnimationController.Dispose();
            }

            /// <summary>
            /// Renders the animated model
            /// </summary>
            /// Recursive render one animation frame + redirect to sibling frame + redirect to firstchild frame
            private void DrawFrameRecursively(Frame frame, Matrix parentMatrix)
            {
                CustomMeshContainer mesh = frame.MeshContainer as CustomMeshContainer;
                while(mesh != null)
                {
                    // Each frame's matrix is its own transformation followed by the accumulated
                    // parent matrix (local * parent, the row-vector order used by Direct3D).
                    Matrix myMatrix = frame.TransformationMatrix * parentMatrix;

                    if(mesh.Materials != null)
                    {
                        for(int i = 0; i < mesh.Materials.Length; i++)
                        {
                            if(mesh.Materials[i] != null)
                            {
                                // The world matrix and the material are set again before every
                                // subset, because a subset's material may change device state.
                                GraphicForm.WorldMatrix = myMatrix;
                                mesh.Materials[i].SelectWithoutShader();
                                mesh.MeshData.Mesh.DrawSubset(i);
                            }
                        }
                    }
                    mesh = mesh.NextContainer as CustomMeshContainer;
                }
                // A sibling shares the same parent, so it gets parentMatrix. Children get this
                // frame's combined matrix.
                if(frame.FrameSibling != null)
                    DrawFrameRecursively(frame.FrameSibling, parentMatrix);
                if(frame.FrameFirstChild != null)
                    DrawFrameRecursively(frame.FrameFirstChild, frame.TransformationMatrix * parentMatrix);
            }

            /// <summary>
            /// Render animated model
            /// </summary>
            /// <param name="renderMatrix">Matrix to influence world rendering position matrix</param>
            public override void Render(Matrix renderMatrix)
            {
                // A model holding a single D3DMesh is drawn by the base class, without animation.
                if (D3DMesh != null)
                { // This is not an animated model then...
                    base.Render(renderMatrix);
                    return;
                }
                // Animate runs before drawing so that the frame transformation matrices are
                // updated for the current time.
                Animate();

                DrawFrameRecursively(rootFrame.FrameHierarchy, objectMatrix * renderMatrix);
            }

            /// <summary>
            /// Animate model
            /// </summary>
            /// <param name="animationSpeedFactor">Animation speed factor</param>
            public void Animate(float animationSpeedFactor)
            {
                if (rootFrame.AnimationController != null)
                {
                    // The time is absolute: the speed factor multiplied by the total elapsed
                    // milliseconds, converted to seconds. For example, a factor of 2 after 1500 ms
                    // gives 3.0 s. Changing the factor therefore jumps the animation position
                    // instead of changing its rate from now on.
                    currentAnimationTime = animationSpeedFactor * ElapsedTime.MsTotal / 1000.0f;
                    // Once the computed time passes 1e15, both the local time and the controller
                    // time are reset to zero.
                    if(currentAnimationTime > 1e15f)
                    {
                        currentAnimationTime = 0.0f;
                        rootFrame.AnimationController.ResetTime();
                    }
                    // AdvanceTime takes a delta, so the controller's current time is subtracted. A
                    // negative delta, for example after the speed factor is lowered, is clamped to
                    // zero, and the animation then holds still until the absolute time catches up.
                    double timeDelta = currentAnimationTime - rootFrame.AnimationController.Time;
                    if(timeDelta < 0.0d)
                        timeDelta = 0.0f;
                    rootFrame.AnimationController.AdvanceTime(timeDelta);
                }
            }

            /// <summary>
            /// Animate model with a speed factor of 1
            /// </summary>
            public void Animate()
            {
                Animate(1.0f);
            }

            /// <summary>
            /// Renders the animated model with shader
            /// </summary>
            private void DrawFrameRecursivelyWithShader(Frame frame, Matrix parentMatrix,
                ParallaxShader shader)
            {
                CustomMeshContainer mesh = frame.MeshContainer as CustomMeshContainer;
                while (mesh != null)
                {
                    // The shader's world matrix is set and CommitChanges is called once per mesh
                    // container. The subsets below are drawn inside the pass the caller has
                    // already begun, so later changes would not reach the GPU without the commit.
                    shader.WorldMatrix = frame.TransformationMatrix * parentMatrix;
                    shader.D3DEffect.CommitChanges();

                    if(mesh.Materials != null)
                    {
                        for(int i = 0; i < mesh.Materials.Length; i++)
                        {
                        // IMPORTANT NOTE:
                        // Calling ParallaxShader.BaseMeshToShaderMesh() will not help you because the mesh used in the
                        // rendering pipeline is of the type BaseMesh and NOT Microsoft.DirectX.Direct3D.Mesh, that means we can't apply
                        // an effect to it and we need to pass the world matrix to SetWorldMatrix.
                        // Our inherited ParallaxShader rendering class will do this for us. Note that this parallax effect also
                        // supports non parallax models and use non reliefmapping techniques then.
                        // That means we can use this parallax effect as our standard model effect.
                            if(mesh.Materials[i] != null)
                            {
                                mesh.MeshData.Mesh.DrawSubset(i);
                            }
                        }
                    }
                    mesh = mesh.NextContainer as CustomMeshContainer;
                }
                if (frame.FrameSibling != null)
                    DrawFrameRecursivelyWithShader(frame.FrameSibling, parentMatrix, shader);
                if (frame.FrameFirstChild != null)
                    DrawFrameRecursivelyWithShader(frame.FrameFirstChild, frame.TransformationMatrix * parentMatrix, shader);
            }

            /// <summary>
            /// Renders the animated model with shader
            /// </summary>
            /// <param name="parentMatrix">Parent matrix</param>
            public void RenderWithShader(Matrix parentMatrix, ParallaxShader shader)
            {
                // Unlike Render, this does not call Animate, so the caller must advance the
                // animation first.
                DrawFrameRecursivelyWithShader(FirstFrame, objectMatrix * parentMatrix, shader);
            }

            /// <summary>
            /// Renders the animated model without shader
            /// </summary>
            private void DrawFrameRecursivelyWithoutShader(Frame frame, Matrix parentMatrix)
            {
                CustomMeshContainer mesh = frame.MeshContainer as CustomMeshContainer;
                while (mesh != null)
                {
                    // The device world matrix is set once per container, and no material is
                    // selected. The texture and material already on the device are used for every
                    // subset.
                    GraphicForm.WorldMatrix = frame.TransformationMatrix * parentMatrix;

                    if(mesh.Materials != null)
                    {
                        for(int i = 0; i < mesh.Materials.Length; i++)
                        {
                            if(mesh.Materials[i] != null)
                            {
                                mesh.MeshData.Mesh.DrawSubset(i);
                            }
                        }
                    }
                    mesh = mesh.NextContainer as CustomMeshContainer;
                }
                if (frame.FrameSibling != null)
                    DrawFrameRecursivelyWithoutShader(frame.FrameSibling, parentMatrix);
                if (frame.FrameFirstChild != null)
                    DrawFrameRecursivelyWithoutShader(frame.FrameFirstChild, frame.TransformationMatrix * parentMatrix);
            }

            /// <summary>
            /// Renders the animated model without shader
            /// </summary>
            /// <param name="parentMatrix">Parent matrix</param>
            public void RenderWithoutShader(Matrix parentMatrix)
            {
                // This also skips Animate, and it uses FirstFrame directly, which is null if
                // loading failed.
                DrawFrameRecursivelyWithoutShader(FirstFrame, objectMatrix * parentMatrix);
            }

            /// <summary>
            /// Reset the animation
            /// </summary>
            public void ResetAnimation()
            {
                currentAnimationTime = 0.0f;
                // This throws if the model has no animation controller, whereas Animate checks for
                // one.
                rootFrame.AnimationController.ResetTime();
                // Advance by zero to go the default animation set
                rootFrame.AnimationController.AdvanceTime(0.0f);
            }
        #endregion
    }
}
