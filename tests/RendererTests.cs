/*
 * Each test opens a real Renderer window with a GL context. One test checks the close sequence and
 * one checks that the matrix notice is printed only once. Two tests draw a lit triangle and read
 * back its centre pixel to compare the colour.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using OpenGLRenderer;
using OpenGLRenderer.Geometry;
using Xunit;

namespace Tests
{
	public class RendererTests
	{
		[DllImport("libGL.so.1")]
		private static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, byte[] data);

		[Fact]
		public void NewRenderer_IsALiveWindow_WhoseFirstCloseOnlyEndsIsAlive()
		{
			Renderer renderer = new Renderer();
			Assert.True(renderer.IsAlive);
			Assert.True(renderer.Window.Visible);
			Assert.Equal(new Size(800, 600), renderer.Resolution);

			// The first Close only clears IsAlive and leaves the window showing; the second Close
			// hides it.
			renderer.Window.Close();
			Assert.False(renderer.IsAlive);
			Assert.True(renderer.Window.Visible);

			renderer.Window.Close();
			Assert.False(renderer.Window.Visible);
		}

		[Fact]
		public void SetDefaultTransformations_PrintsItsNoticeOnce()
		{
			Renderer renderer = new Renderer();
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// Three calls are made, yet the captured output must hold the notice exactly once.
				for (int i = 0; i < 3; i++) renderer.SetDefaultTransformations();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Single(Regex.Matches(output.ToString(), "Automatic projection and model-view matrix."));
		}

		[Fact]
		public void FlatTriangle_IsLitOrangeInTheMiddleOfTheWindow()
		{
			Assert.Equal(new[] { 255, 38, 0 }, DrawFlatTriangle(null));
		}

		[Fact]
		public void SetLight_WithAColour_ChangesTheLitColour()
		{
			// A blue light adds nothing to orange, which keeps only the ambient share.
			Assert.Equal(new[] { 51, 6, 0 }, DrawFlatTriangle(new Float3(0f, 0f, 1f)));
		}

		/// <summary>
		/// Draws a flat triangle over the middle of the window, facing the light, and reads that
		/// pixel back before Render() shows the frame.
		/// </summary>
		private static int[] DrawFlatTriangle(Float3? lightColor)
		{
			Renderer renderer = new Renderer();
			OpenGL4NET.Matrix identity = OpenGL4NET.Matrix.Identity;
			// With identity projection and model-view, the triangle's coordinates are clip
			// coordinates, so it covers the window's centre pixel.
			renderer.SetProjectionMatrix(ref identity);
			renderer.SetModelViewMatrix(ref identity);
			if (lightColor.HasValue) renderer.SetLight(new Float3(0f, 0f, 1f), lightColor);

			// The normal (0, 0, 2) points along +z, toward the viewer and toward the light
			// direction (0, 0, 1) that SetLight gets here.
			renderer.AddTriangle(new Float3(-1f, -1f, 0f), new Float3(1f, -1f, 0f), new Float3(0f, 1f, 0f), new Float3(0f, 0f, 2f));
			byte[] pixel = new byte[3];
			glReadPixels(renderer.Resolution.Width / 2, renderer.Resolution.Height / 2, 1, 1, 0x1907 /* RGB */, 0x1401 /* UNSIGNED_BYTE */, pixel);
			renderer.Render();
			return new int[] { pixel[0], pixel[1], pixel[2] };
		}
	}
}
