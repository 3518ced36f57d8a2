using System;
using OpenGLRenderer.Geometry;
using Point = OpenGLRenderer.Geometry.Point;

namespace OpenGLRenderer.Example
{
	/// <summary>
	/// The Renderer calls that the rotation program does not make: a coloured light, the default
	/// matrices, flat triangles with their face normals, and one triangle of coloured points.
	/// </summary>
	public static class Program
	{
		private static readonly Float3[] corners =
		{
			new Float3(-0.5f, 0f, -0.29f),
			new Float3(0.5f, 0f, -0.29f),
			new Float3(0f, 0f, 0.58f),
			new Float3(0f, 0.8f, 0f),
		};

		// The corners of each face of the tetrahedron, counter-clockwise seen from outside.
		private static readonly int[,] faces = { { 0, 1, 2 }, { 0, 3, 1 }, { 1, 3, 2 }, { 2, 3, 0 } };

		public static void Main()
		{
			Renderer renderer = new Renderer();
			renderer.SetLight(new Float3(0.3f, 0.5f, 1f), new Float3(1f, 0.9f, 0.6f));

			while (renderer.IsAlive)
			{
				renderer.SetDefaultTransformations();

				for (int i = 0; i < faces.GetLength(0); i++)
				{
					Float3 a = corners[faces[i, 0]], b = corners[faces[i, 1]], c = corners[faces[i, 2]];
					renderer.AddTriangle(a, b, c, FaceNormal(a, b, c));
				}

				// A floor under the tetrahedron, its colour blended from the three corners.
				Float3 up = new Float3(0f, 1f, 0f);
				renderer.AddTriangle(
					new Point(new Float3(-0.9f, -0.1f, 0.6f), up, new Float3(0f, 1f, 0f)),
					new Point(new Float3(0.9f, -0.1f, 0.6f), up, new Float3(1f, 1f, 0f)),
					new Point(new Float3(0f, -0.1f, -0.9f), up, new Float3(1f, 0f, 1f)));

				renderer.Render();
			}
		}

		private static Float3 FaceNormal(Float3 a, Float3 b, Float3 c)
		{
			Float3 u = new Float3(b.x - a.x, b.y - a.y, b.z - a.z);
			Float3 v = new Float3(c.x - a.x, c.y - a.y, c.z - a.z);
			return new Float3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x);
		}
	}
}
