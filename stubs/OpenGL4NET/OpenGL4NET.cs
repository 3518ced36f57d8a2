// Stand-in for the OpenGL4NET binding, which no package registry serves. It holds only the members
// that OpenGLRenderer and ZPG2Rotacniteleso call, and hands every GL call on to the machine's own
// OpenGL (libGL.so.1), with a GLX context on the form's X window as Mono's Windows Forms makes it.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenGL4NET
{
	public static class EnableCap
	{
		public const uint VENDOR = 0x1F00;
		public const uint RENDERER = 0x1F01;
		public const uint VERSION = 0x1F02;
		public const uint SHADING_LANGUAGE_VERSION = 0x8B8C;
		public const uint RED_BITS = 0x0D52;
		public const uint GREEN_BITS = 0x0D53;
		public const uint BLUE_BITS = 0x0D54;
		public const uint ALPHA_BITS = 0x0D55;
		public const uint DEPTH_BITS = 0x0D56;
		public const uint STENCIL_BITS = 0x0D57;
		public const uint MAX_LIGHTS = 0x0D31;
		public const uint MAX_CLIP_PLANES = 0x0D32;
		public const uint MAX_TEXTURE_SIZE = 0x0D33;
		public const uint MAX_ATTRIB_STACK_DEPTH = 0x0D35;
		public const uint MAX_MODELVIEW_STACK_DEPTH = 0x0D36;
		public const uint MAX_PROJECTION_STACK_DEPTH = 0x0D38;
		public const uint MAX_TEXTURE_STACK_DEPTH = 0x0D39;
		public const uint CULL_FACE = 0x0B44;
		public const uint LIGHTING = 0x0B50;
		public const uint COLOR_MATERIAL = 0x0B57;
		public const uint DEPTH_TEST = 0x0B71;
		public const uint LIGHT0 = 0x4000;
	}

	public static class ShadingMode
	{
		public const uint FLAT = 0x1D00;
		public const uint SMOOTH = 0x1D01;
	}

	public static class LightName
	{
		public const uint LIGHT0 = 0x4000;
	}

	public static class LightParameter
	{
		public const uint DIFFUSE = 0x1201;
		public const uint POSITION = 0x1203;
	}

	public static class MatrixMode
	{
		public const uint MODELVIEW = 0x1700;
		public const uint PROJECTION = 0x1701;
	}

	public static class BeginMode
	{
		public const uint LINE_LOOP = 0x0002;
		public const uint TRIANGLES = 0x0004;
	}

	public static class ClearBufferMask
	{
		public const uint DEPTH_BUFFER_BIT = 0x0100;
		public const uint COLOR_BUFFER_BIT = 0x4000;
	}

	public static class gl
	{
		private const string LIB = "libGL.so.1";

		[DllImport(LIB, EntryPoint = "glGetString")] public static extern IntPtr GetString(uint name);
		[DllImport(LIB, EntryPoint = "glGetIntegerv")] public static extern void GetIntegerv(uint pname, int[] data);
		[DllImport(LIB, EntryPoint = "glClearColor")] public static extern void ClearColor(float r, float g, float b, float a);
		[DllImport(LIB, EntryPoint = "glClearDepth")] public static extern void ClearDepth(double depth);
		[DllImport(LIB, EntryPoint = "glEnable")] public static extern void Enable(uint cap);
		[DllImport(LIB, EntryPoint = "glDisable")] public static extern void Disable(uint cap);
		[DllImport(LIB, EntryPoint = "glShadeModel")] public static extern void ShadeModel(uint mode);
		[DllImport(LIB, EntryPoint = "glViewport")] public static extern void Viewport(int x, int y, int width, int height);
		[DllImport(LIB, EntryPoint = "glClear")] public static extern void Clear(uint mask);
		[DllImport(LIB, EntryPoint = "glLightfv")] public static extern void Lightfv(uint light, uint pname, float[] parameters);
		[DllImport(LIB, EntryPoint = "glMatrixMode")] public static extern void MatrixMode(uint mode);
		[DllImport(LIB, EntryPoint = "glLoadIdentity")] public static extern void LoadIdentity();
		[DllImport(LIB, EntryPoint = "glLoadMatrixf")] public static extern void LoadMatrixf(float[] m);
		[DllImport(LIB, EntryPoint = "glBegin")] public static extern void Begin(uint mode);
		[DllImport(LIB, EntryPoint = "glEnd")] public static extern void End();
		[DllImport(LIB, EntryPoint = "glNormal3f")] public static extern void Normal3f(float x, float y, float z);
		[DllImport(LIB, EntryPoint = "glColor3f")] public static extern void Color3f(float r, float g, float b);
		[DllImport(LIB, EntryPoint = "glVertex3f")] public static extern void Vertex3f(float x, float y, float z);

		public static class Extension
		{
			/// <summary>
			/// Compares the leading "major.minor" of the current context's GL_VERSION; false when no
			/// context is current.
			/// </summary>
			public static bool isVersionOrHihger(int major, int minor)
			{
				string version = Marshal.PtrToStringAnsi(GetString(EnableCap.VERSION));
				if (version == null) return false;

				string[] parts = version.Split(' ')[0].Split('.');
				int actualMajor = Int32.Parse(parts[0]);
				int actualMinor = Int32.Parse(parts[1]);
				return actualMajor > major || (actualMajor == major && actualMinor >= minor);
			}
		}
	}

	public class RenderingContextSetting
	{
		public enum ProfileEnum { Compatibility }
		public enum ContextEnum { Forward }

		public int majorVersion;
		public int minorVersion;
		public ProfileEnum profile;
		public ContextEnum context;
	}

	public class RenderingContext
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct XVisualInfo
		{
			public IntPtr visual;
			public IntPtr visualid;
			public int screen, depth, c_class;
			public IntPtr red_mask, green_mask, blue_mask;
			public int colormap_size, bits_per_rgb;
		}

		[DllImport("libX11.so.6")] private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);
		[DllImport("libX11.so.6")] private static extern IntPtr XVisualIDFromVisual(IntPtr visual);
		[DllImport("libX11.so.6")] private static extern IntPtr XGetVisualInfo(IntPtr display, IntPtr mask, ref XVisualInfo template, out int count);
		[DllImport("libGL.so.1")] private static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
		[DllImport("libGL.so.1")] private static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport("libGL.so.1")] private static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

		private const int VisualIDMask = 0x1;

		private IntPtr display;
		private IntPtr drawable;

		/// <summary>
		/// A child control filling the form, so the drawable matches the form's client area.
		/// Opaque: Windows Forms paints no background over what GL draws.
		/// </summary>
		private class Surface : Control
		{
			public Surface()
			{
				SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
				Dock = DockStyle.Fill;
			}
		}

		/// <summary>
		/// Creates a GLX context on the window's own visual and makes it current on this thread.
		/// Without a context the GL queries answer nothing and isVersionOrHihger is false.
		/// </summary>
		public static RenderingContext CreateContext(Form window, RenderingContextSetting setting)
		{
			Surface surface = new Surface();
			window.Controls.Add(surface);

			RenderingContext rc = new RenderingContext();
			// Mono's Windows Forms keeps its X connection in XplatUIX11.DisplayHandle; using it
			// keeps the window's creation and GL's drawing in one ordered stream of requests.
			Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
			rc.display = (IntPtr)x11.GetField("DisplayHandle", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			rc.drawable = surface.Handle;

			// XWindowAttributes starts with six ints, then the Visual pointer.
			IntPtr attributes = Marshal.AllocHGlobal(256);
			XGetWindowAttributes(rc.display, rc.drawable, attributes);
			XVisualInfo template = new XVisualInfo();
			template.visualid = XVisualIDFromVisual(Marshal.ReadIntPtr(attributes, 6 * sizeof(int)));
			Marshal.FreeHGlobal(attributes);

			int count;
			IntPtr visualInfo = XGetVisualInfo(rc.display, (IntPtr)VisualIDMask, ref template, out count);
			IntPtr context = glXCreateContext(rc.display, visualInfo, IntPtr.Zero, true);
			glXMakeCurrent(rc.display, rc.drawable, context);
			return rc;
		}

		public void SwapBuffers()
		{
			glXSwapBuffers(display, drawable);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void Add(Vector3 v)
		{
			x += v.x;
			y += v.y;
			z += v.z;
		}

		/// <summary>
		/// Leaves a zero vector unchanged.
		/// </summary>
		public void Normalize()
		{
			float n = (float)Math.Sqrt(x * x + y * y + z * z);
			if (n == 0) return;

			x /= n;
			y /= n;
			z /= n;
		}
	}

	/// <summary>
	/// Row-vector convention (v' = v * M): m41..m43 hold the translation, and FloatArray, row by
	/// row, is the column-major array that glLoadMatrixf takes.
	/// </summary>
	public struct Matrix
	{
		public float m11, m12, m13, m14;
		public float m21, m22, m23, m24;
		public float m31, m32, m33, m34;
		public float m41, m42, m43, m44;

		public static Matrix Identity
		{
			get { return new Matrix() { m11 = 1, m22 = 1, m33 = 1, m44 = 1 }; }
		}

		public float[] FloatArray
		{
			get { return new float[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44 }; }
		}

		/// <summary>
		/// Field of view in degrees, as gluPerspective.
		/// </summary>
		public static Matrix Perspective(float fovY, float aspect, float near, float far)
		{
			float f = (float)(1 / Math.Tan(fovY * Math.PI / 360));
			return new Matrix()
			{
				m11 = f / aspect,
				m22 = f,
				m33 = (far + near) / (near - far),
				m34 = -1,
				m43 = 2 * far * near / (near - far),
			};
		}

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.m41 = x;
			m.m42 = y;
			m.m43 = z;
			return m;
		}

		/// <summary>
		/// Angle in degrees about the axis (x, y, z), as glRotatef.
		/// </summary>
		public static Matrix Rotation(float angle, float x, float y, float z)
		{
			float n = (float)Math.Sqrt(x * x + y * y + z * z);
			x /= n;
			y /= n;
			z /= n;
			float c = (float)Math.Cos(angle * Math.PI / 180);
			float s = (float)Math.Sin(angle * Math.PI / 180);
			float t = 1 - c;
			return new Matrix()
			{
				m11 = t * x * x + c, m12 = t * x * y + s * z, m13 = t * x * z - s * y,
				m21 = t * x * y - s * z, m22 = t * y * y + c, m23 = t * y * z + s * x,
				m31 = t * x * z + s * y, m32 = t * y * z - s * x, m33 = t * z * z + c,
				m44 = 1,
			};
		}

		public void SetIdentity()
		{
			this = Identity;
		}

		public void Translate(float x, float y, float z)
		{
			Matrix t = Translation(x, y, z);
			Mult(ref t);
		}

		/// <summary>
		/// this = m * this: the matrix multiplied last acts first on vertices.
		/// </summary>
		public void Mult(ref Matrix m)
		{
			float[] a = m.FloatArray, b = FloatArray, r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];

			this = new Matrix()
			{
				m11 = r[0], m12 = r[1], m13 = r[2], m14 = r[3],
				m21 = r[4], m22 = r[5], m23 = r[6], m24 = r[7],
				m31 = r[8], m32 = r[9], m33 = r[10], m34 = r[11],
				m41 = r[12], m42 = r[13], m43 = r[14], m44 = r[15],
			};
		}
	}
}
