/*
 * Loads the sample Rocket model and a generated Crate model through AnimatedModel, then checks the
 * frame tree, materials, vertex formats, rendering, animation and disposal. The static constructor
 * creates the GraphicForm whose static DirectXDevice every test draws on, and writes Crate.x into
 * the models directory before any test runs. Draw calls are seen as console lines, which
 * ConsoleLines captures. World matrices are checked against products of frame matrices with the
 * child's local matrix on the left, because the matrices act on row vectors.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using PizzaCommander.Graphics;
using PizzaCommander.GraphicsScreen;
using PizzaCommander.Helpers;
using PizzaCommander.Shaders;
using Xunit;

namespace PizzaCommander.Tests
{
	public class AnimatedModelTests
	{
		/// <summary>
		/// A model that is no rocket: two top-level frames, an effect instance naming the texture.
		/// </summary>
		private const string CrateModel = @"xof 0303txt 0032
Frame Crate {
 FrameTransformMatrix { 2,0,0,0, 0,2,0,0, 0,0,2,0, 1,0,0,1;; }
 Mesh { 3; 0;0;0;, 1;0;0;, 0;1;0;; 1; 3;0,1,2;;
  MeshNormals { 1; 0;0;1;; 1; 3;0,0,0;; }
  MeshMaterialList { 1; 1; 0;; Material { 1;0;0;1;; 5; 0;0;0;; 0;0;0;;
   TextureFilename { ""textures\\Old.dds""; }
   EffectInstance { ""ParallaxMapping.fx""; EffectParamString { ""diffuseTexture""; ""Crate.dds""; } } } } }
}
Frame Lid {
 FrameTransformMatrix { 1,0,0,0, 0,1,0,0, 0,0,1,0, 0,3,0,1;; }
 Mesh { 3; 0;0;0;, 1;0;0;, 0;1;0;; 1; 3;0,1,2;; }
}";

		private static readonly Matrix RenderMatrix = Matrix.Translation(5, 0, 0);

		/// <summary>
		/// Gives the tests the object matrix of the model.
		/// </summary>
		private class ProbeModel : AnimatedModel
		{
			public ProbeModel(string setFilename) : base(setFilename) { }
			public Matrix ObjectMatrix { get { return objectMatrix; } }
		}

		static AnimatedModelTests()
		{
			new GraphicForm();
			// Crate differs from Rocket in two ways. It has two top-level frames, so the second
			// one is only reachable as a sibling. Its material has both a TextureFilename and an
			// EffectInstance, and the tests expect the effect's diffuseTexture parameter to win.
			File.WriteAllText(Path.Combine(Directories.ModelsDirectory, "Crate.x"), CrateModel);
		}

		/// <summary>
		/// Console.Out is restored in the finally block, so an action that throws does not leave
		/// later tests writing into the StringWriter.
		/// </summary>
		private static string[] ConsoleLines(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try { action(); }
			finally { Console.SetOut(console); }
			// RemoveEmptyEntries drops the empty piece left after the final newline, so a single
			// WriteLine gives exactly one line.
			return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void StartDrawsTheModelAndRunsTheOrder()
		{
			int exitCode = 1;
			// The arguments are the model name, the pizza type and then the ingredients in order.
			// In the expected output, Olive is reported as unknown and the joker supplies Tomato,
			// the first ingredient still needed. Cheese and Salami then complete the pizza, so
			// nothing is still needed.
			string[] lines = ConsoleLines(() => exitCode = Program.Main(new[] { "Rocket", "salami", "JOKER", "Olive", "cheese", "salami" }));
			Assert.Equal(0, exitCode);
			Assert.Equal(new[] { "Model Rocket valid: True", "First material texture: Rocket.dds", "DrawSubset 0: 2 triangles",
				"DrawSubset 0: 1 triangles", "Unknown ingredient: Olive", "Pizza: Salami", "On the pizza: Tomato, Cheese, Salami",
				"Still needed: ", "Completed: True" }, lines);
		}

		[Fact]
		public void LoadsTheRocketWithSharedMaterialAndNormalsOnly()
		{
			AnimatedModel model = new AnimatedModel("Rocket");
			Assert.True(model.Valid);
			Assert.Equal("Rocket", model.FirstFrame.Name);
			Assert.Equal("Fin", model.FirstFrame.FrameFirstChild.Name);
			Assert.Equal("Rocket.dds", model.FirstMaterial.diffuseTexture.Filename);
			Assert.NotNull(model.FirstMaterial.diffuseTexture.D3DTexture);

			AnimatedModel.CustomMeshContainer body = model.FirstCustomMeshContainer;
			AnimatedModel.CustomMeshContainer fin = (AnimatedModel.CustomMeshContainer)model.FirstFrame.FrameFirstChild.MeshContainer;
			// Body and fin hold the very same material object, not two equal copies.
			Assert.Same(body.Materials[0], fin.Materials[0]);
			Assert.Equal(1, body.NumberOfAttributes);
			Assert.Equal(VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1, body.MeshData.Mesh.VertexFormat);
			Assert.Equal(VertexFormats.Position | VertexFormats.Normal, fin.MeshData.Mesh.VertexFormat);
			Assert.DoesNotContain(body.MeshData.Mesh.Declaration, e => e.DeclarationUsage == DeclarationUsage.Tangent);
		}

		[Fact]
		public void LoadsOtherModelsWithTangentsAndTheEffectTexture()
		{
			// Names are accepted with or without ".x": "Crate.x" here and "Crate" later both load,
			// and the log message for NoSuchModel shows the extension being appended.
			AnimatedModel model = new AnimatedModel("Crate.x");
			Assert.True(model.Valid);
			Assert.Equal("Crate.dds", model.FirstMaterial.diffuseTexture.Filename);
			Assert.Equal("Lid", model.FirstFrame.FrameSibling.Name);
			Assert.Contains(model.FirstCustomMeshContainer.MeshData.Mesh.Declaration, e => e.DeclarationUsage == DeclarationUsage.Tangent);
		}

		[Fact]
		public void MissingModelIsNotValidAndLogged()
		{
			AnimatedModel model = new AnimatedModel("NoSuchModel");
			Assert.False(model.Valid);
			Assert.Contains("File NoSuchModel.x does not exists!", File.ReadAllText(Path.Combine(Directories.ProgramDirectory, "Log.txt")));
		}

		[Fact]
		public void RenderDrawsEverySubsetWithItsFrameMatrixAndMaterial()
		{
			ProbeModel model = new ProbeModel("Rocket");
			// Clearing texture stage 0 first means the Assert.Same below can only pass if Render
			// set the texture itself.
			GraphicForm.DirectXDevice.SetTexture(0, null);
			string[] lines = ConsoleLines(() => model.Render(RenderMatrix));
			Assert.Equal(new[] { "DrawSubset 0: 2 triangles", "DrawSubset 0: 1 triangles" }, lines);
			Frame rocket = model.FirstFrame, fin = rocket.FrameFirstChild;
			// The fin is drawn last, so the device keeps its world matrix. That matrix is fin *
			// (rocket * (object * render)), with each parent's combined matrix on the right.
			Assert.Equal(fin.TransformationMatrix * (rocket.TransformationMatrix * (model.ObjectMatrix * RenderMatrix)),
				GraphicForm.DirectXDevice.Transform.World);
			Assert.Equal(255, GraphicForm.DirectXDevice.Material.Diffuse.R);
			Assert.Same(model.FirstMaterial.diffuseTexture.D3DTexture, GraphicForm.DirectXDevice.GetTexture(0));
		}

		[Fact]
		public void RenderWithShaderPutsTheWorldMatrixIntoTheShader()
		{
			ProbeModel model = new ProbeModel("Rocket");
			ParallaxShader shader = new ParallaxShader();
			Assert.Equal(2, ConsoleLines(() => model.RenderWithShader(RenderMatrix, shader)).Length);
			Frame rocket = model.FirstFrame, fin = rocket.FrameFirstChild;
			Assert.Equal(fin.TransformationMatrix * (rocket.TransformationMatrix * (model.ObjectMatrix * RenderMatrix)), shader.WorldMatrix);
		}

		[Fact]
		public void RenderWithoutShaderGivesSiblingsTheParentMatrix()
		{
			ProbeModel model = new ProbeModel("Crate");
			// The Lid mesh has no MeshMaterialList, so the loader gives it no materials, and only
			// the Crate subset produces a line.
			Assert.Single(ConsoleLines(() => model.RenderWithoutShader(RenderMatrix)));
			// Lid is a sibling, so its world matrix builds on the object and render matrices
			// alone, without the Crate frame's scaling by 2.
			Assert.Equal(model.FirstFrame.FrameSibling.TransformationMatrix * (model.ObjectMatrix * RenderMatrix),
				GraphicForm.DirectXDevice.Transform.World);
		}

		[Fact]
		public void AnimateTurnsTheFinBetweenItsKeysAndResetBringsItBack()
		{
			AnimatedModel model = new AnimatedModel("Rocket");
			Frame fin = model.FirstFrame.FrameFirstChild;
			model.Animate();
			// Between the keys 0 and 90 degrees about Y the first and third rows mix
			Matrix turned = fin.TransformationMatrix;
			// A value strictly above zero shows that time has moved past the first key. A value no
			// greater than 1 shows it has not gone past the second.
			Assert.InRange(turned.M31, 1e-6f, 1);
			// This sum holds when the two key matrices are blended element by element: at fraction
			// t, M11 = 1 - t and M31 = t, for example 0.75 + 0.25 at t = 0.25.
			Assert.Equal(1, turned.M11 + turned.M31, 5);
			Assert.Equal(-turned.M31, turned.M13);
			// The upward offset of 1 is the same in both keys, so blending keeps it.
			Assert.Equal(1, turned.M42);

			model.ResetAnimation();
			Assert.Equal(Matrix.Translation(0, 1, 0), fin.TransformationMatrix);
		}

		[Fact]
		public void DisposeFreesEveryMesh()
		{
			AnimatedModel model = new AnimatedModel("Rocket");
			Mesh body = model.FirstCustomMeshContainer.MeshData.Mesh;
			Mesh fin = model.FirstFrame.FrameFirstChild.MeshContainer.MeshData.Mesh;
			model.Dispose();
			Assert.True(body.Disposed);
			Assert.True(fin.Disposed);
		}
	}
}
