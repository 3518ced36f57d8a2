/*
 * Opens a Windows Forms window with a fixed-function OpenGL context and draws into it in immediate
 * mode. The constructor creates the window, hooks resize and close handlers and runs
 * InitializeOpenGL, which logs driver limits and sets depth test, lighting and one directional
 * light. A caller then sets matrices (SetDefaultTransformations or the two setters), issues
 * AddTriangle calls, and calls Render once per frame to present, clear and pump window events.
 * IsAlive is the loop condition: it turns false when setup fails or on the first close request.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenGL4NET;
using OpenGLRenderer.Geometry;
using Point = OpenGLRenderer.Geometry.Point;

namespace OpenGLRenderer
{
	public class Renderer
	{
		private static readonly Size WINDOW_DEFAULT_SIZE = new Size(800, 600);

		private Form window;
		/// <summary>
		/// Callers should end their frame loop once this is false.
		/// </summary>
		public bool IsAlive { get; private set; }

		private RenderingContext rc;

		/// <summary>
		/// Used only so the automatic-matrix message is printed once.
		/// </summary>
		private bool defaultTransformations;

		public Size Resolution
		{
			get { return window.ClientSize; }
		}

		public Form Window
		{
			get { return window; }
		}

		public Renderer()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(true);

			IsAlive = true;
			window = new Form();
			window.Text = "ZPG: OpenGL Renderer";
			window.ClientSize = WINDOW_DEFAULT_SIZE;
			window.StartPosition = FormStartPosition.CenterScreen;
			window.Resize += Window_FormResize;
			window.FormClosing += Window_FormClosing;

			// If setup fails the window is never shown and IsAlive is false, so a caller's loop
			// exits at once.
			if (!InitializeOpenGL())
			{
				IsAlive = false;
			}
			else
			{
				window.Show();
			}
		}

		private bool InitializeOpenGL()
		{
			// A 1.0 compatibility context keeps the fixed-function calls used here (Begin/End,
			// lights, matrix stack) available.
			rc = RenderingContext.CreateContext(window, new RenderingContextSetting()
			{
				majorVersion = 1,
				minorVersion = 0,
				profile = RenderingContextSetting.ProfileEnum.Compatibility,
				context = RenderingContextSetting.ContextEnum.Forward,

			});

			Console.WriteLine("GPU info:");
			Console.WriteLine("   GL VENDOR: " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(gl.GetString(EnableCap.VENDOR)));
			Console.WriteLine("   GL RENDERER: " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(gl.GetString(EnableCap.RENDERER)));
			Console.WriteLine("   GL VERSION: " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(gl.GetString(EnableCap.VERSION)));
			Console.WriteLine("   GL SHADING_LANGUAGE_VERSION: " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(gl.GetString(EnableCap.SHADING_LANGUAGE_VERSION)));

			// Int32.MinValue is a marker: if a query leaves the value untouched the log prints
			// NULL. It is reset before each query so one result cannot be mistaken for the next.
			int[] queryParam = new int[1];
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.RED_BITS, queryParam);
			Console.WriteLine("   RED_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.GREEN_BITS, queryParam);
			Console.WriteLine("   GREEN_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.BLUE_BITS, queryParam);
			Console.WriteLine("   BLUE_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.ALPHA_BITS, queryParam);
			Console.WriteLine("   ALPHA_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.DEPTH_BITS, queryParam);
			Console.WriteLine("   DEPTH_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.STENCIL_BITS, queryParam);
			Console.WriteLine("   STENCIL_BITS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_LIGHTS, queryParam);
			Console.WriteLine("   MAX_LIGHTS: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_TEXTURE_SIZE, queryParam);
			Console.WriteLine("   MAX_TEXTURE_SIZE: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_CLIP_PLANES, queryParam);
			Console.WriteLine("   MAX_CLIP_PLANES: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_MODELVIEW_STACK_DEPTH, queryParam);
			Console.WriteLine("   MAX_MODELVIEW_STACK_DEPTH: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_PROJECTION_STACK_DEPTH, queryParam);
			Console.WriteLine("   MAX_PROJECTION_STACK_DEPTH: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_ATTRIB_STACK_DEPTH, queryParam);
			Console.WriteLine("   MAX_ATTRIB_STACK_DEPTH: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));
			queryParam[0] = Int32.MinValue;
			gl.GetIntegerv(EnableCap.MAX_TEXTURE_STACK_DEPTH, queryParam);
			Console.WriteLine("   MAX_TEXTURE_STACK_DEPTH: " + (queryParam[0] == Int32.MinValue ? "NULL" : queryParam[0].ToString()));


			Console.WriteLine();

			// Returns before any GL state is set; the constructor then marks the renderer dead.
			if (!gl.Extension.isVersionOrHihger(1, 0))
			{
				Console.WriteLine("OpenGL 1.0 not supported.");
				return false;
			}

			// Light blue background; depth clears to the far value 1.0.
			gl.ClearColor(0.0f, 0.5f, 1.0f, 1);
			gl.ClearDepth(1.0);
			gl.Enable(EnableCap.DEPTH_TEST);
			gl.Disable(EnableCap.CULL_FACE);
			gl.Enable(EnableCap.LIGHTING);
			// With COLOR_MATERIAL on, colors sent by Color3f in AddTriangle act as the lit
			// material color.
			gl.Enable(EnableCap.COLOR_MATERIAL);
			gl.ShadeModel(ShadingMode.FLAT);
			// The later ShadeModel call wins, so smooth shading is in effect.
			gl.ShadeModel(ShadingMode.SMOOTH);

			SetLight(new Float3(0f, 0f, 1f));

			// Matches the viewport to the client area; the resize handler keeps it in sync.
			gl.Viewport(0, 0, Resolution.Width, Resolution.Height);
			gl.Clear(ClearBufferMask.COLOR_BUFFER_BIT | ClearBufferMask.DEPTH_BUFFER_BIT);

			return true;
		}

		private void Window_FormResize(object sender, EventArgs e)
		{
			gl.Viewport(0, 0, Resolution.Width, Resolution.Height);
		}

		private void Window_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The first close request is cancelled and only clears IsAlive, letting the caller's
			// loop end by itself; a later close, with IsAlive already false, goes through.
			if (IsAlive)
			{
				e.Cancel = true;
				IsAlive = false;
			}
		}

		public void SetLight(Float3 lightDirection, Float3? lightColor = null)
		{
			gl.Enable(EnableCap.LIGHT0);
			// w = 0 makes LIGHT0 a directional light along the given vector; OpenGL transforms it
			// by the model-view matrix current at this call, so calling it after setting matrices
			// changes the lit direction.
			gl.Lightfv(LightName.LIGHT0, LightParameter.POSITION, new float[] { lightDirection.x, lightDirection.y, lightDirection.z, 0f });
			// Without a color the diffuse term is white; alpha is 1 in both cases.
			if (!lightColor.HasValue)
				gl.Lightfv(LightName.LIGHT0, LightParameter.DIFFUSE, new float[] { 1f, 1f, 1f, 1f });
			else
				gl.Lightfv(LightName.LIGHT0, LightParameter.DIFFUSE, new float[] { lightColor.Value.x, lightColor.Value.y, lightColor.Value.z, 1f });
		}

		public void SetDefaultTransformations()
		{
			// Rebuilds both matrices on every call, so it can be called each frame; the projection
			// uses field of view 45, width/height aspect (800/600 gives about 1.333) and depth
			// range 0.1 to 100.
			if (!defaultTransformations)
			{
				Console.WriteLine("Automatic projection and model-view matrix.");
				defaultTransformations = true;
			}

			// Set default setting of m_projection matrix.
			OpenGL4NET.Matrix m_projection = OpenGL4NET.Matrix.Perspective(45.0f, (float)Resolution.Width / Resolution.Height, 0.1f, 100.0f);

			// Set default setting of m_modelView matrix.
			OpenGL4NET.Matrix m_modelView = OpenGL4NET.Matrix.Translation((float)Math.Sin(Environment.TickCount * 0.0003f) * 0.5f, 0.0f, -2.0f);
			// The model-view moves the scene 2 units along -z and sways it in x by up to 0.5
			// following sin(TickCount*0.0003); the y rotation angle grows twice as fast as the x
			// one, both driven by TickCount, so repeated calls animate the view.
			OpenGL4NET.Matrix tmp = OpenGL4NET.Matrix.Rotation(Environment.TickCount / 128.0f, 1.0f, 0.0f, 0.0f);
			m_modelView.Mult(ref tmp);
			tmp = OpenGL4NET.Matrix.Rotation(Environment.TickCount / 64.0f, 0.0f, 1.0f, 0.0f);
			m_modelView.Mult(ref tmp);
			// A final -0.5 shift in y is multiplied in last.
			tmp = OpenGL4NET.Matrix.Translation(0f, -0.5f, 0f);
			m_modelView.Mult(ref tmp);

			// Statis configuration of m_projection and m_modelView matrices.
			SetModelViewMatrix(ref m_modelView);
			// The model-view is loaded first, so the matrix mode is left at PROJECTION when this
			// method returns.
			SetProjectionMatrix(ref m_projection);
		}

		/// <summary>
		/// Replaces the projection matrix with the given one and leaves PROJECTION as the current
		/// matrix mode.
		/// </summary>
		public void SetProjectionMatrix(ref OpenGL4NET.Matrix m_projection)
		{
			gl.MatrixMode(OpenGL4NET.MatrixMode.PROJECTION);
			gl.LoadIdentity();
			gl.LoadMatrixf(m_projection.FloatArray);
		}

		/// <summary>
		/// Replaces the model-view matrix; SetLight calls made afterwards are transformed by it.
		/// </summary>
		public void SetModelViewMatrix(ref OpenGL4NET.Matrix m_modelView)
		{
			gl.MatrixMode(OpenGL4NET.MatrixMode.MODELVIEW);
			gl.LoadIdentity();
			gl.LoadMatrixf(m_modelView.FloatArray);
		}

		public void AddTriangle(Point p1, Point p2, Point p3)
		{			
			// Normal and color come before each vertex because OpenGL attaches the current normal
			// and color when Vertex3f is issued, so each corner is lit and colored on its own.
			gl.Begin(BeginMode.TRIANGLES);
			{
				gl.Normal3f(p1.normal.x, p1.normal.y, p1.normal.z);
				gl.Color3f(p1.color.x, p1.color.y, p1.color.z);
				gl.Vertex3f(p1.location.x, p1.location.y, p1.location.z);

				gl.Normal3f(p2.normal.x, p2.normal.y, p2.normal.z);
				gl.Color3f(p2.color.x, p2.color.y, p2.color.z);
				gl.Vertex3f(p2.location.x, p2.location.y, p2.location.z);

				gl.Normal3f(p3.normal.x, p3.normal.y, p3.normal.z);
				gl.Color3f(p3.color.x, p3.color.y, p3.color.z);
				gl.Vertex3f(p3.location.x, p3.location.y, p3.location.z);
			}
			gl.End();
		}

		public void AddTriangle(Float3 p1, Float3 p2, Float3 p3, Float3 triangleNormal)
		{
			// Normalizes the local copy only, as Float3 is a struct passed by value; a zero normal
			// stays zero.
			triangleNormal.Normalize();

			// Draws the filled triangle in orange, then its outline as a dark green line loop over
			// the same corners, all with the one face normal so the face lights flat.
			gl.Begin(BeginMode.TRIANGLES);
			gl.Color3f(1f, 0.125f, 0.0f);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p1.x, p1.y, p1.z);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p2.x, p2.y, p2.z);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p3.x, p3.y, p3.z);
			gl.End();
			gl.Begin(BeginMode.LINE_LOOP);
			gl.Color3f(0f, 0.25f, 0.0f);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p1.x, p1.y, p1.z);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p2.x, p2.y, p2.z);
			gl.Normal3f(triangleNormal.x, triangleNormal.y, triangleNormal.z);
			gl.Vertex3f(p3.x, p3.y, p3.z);
			gl.End();		
		}

		public void Render()
		{
			// Shows the frame drawn since the last call and clears the new back buffer, so
			// triangles must be added between Render calls.
			rc.SwapBuffers();
			gl.Clear(ClearBufferMask.COLOR_BUFFER_BIT | ClearBufferMask.DEPTH_BUFFER_BIT);

			// Processes pending window messages, which is how the resize and close handlers get to
			// run during the caller's loop.
			Application.DoEvents();
		}
	}
}
