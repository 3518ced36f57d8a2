/*
 * Holds vertex data for rendering: a Point bundles a position, a unit normal and a color (red when
 * none is given). Float3 is a three-float vector that can rescale itself to unit length.
 */
using System;

namespace OpenGLRenderer.Geometry
{
	public struct Point
	{
		public Float3 location;
		public Float3 normal;
		public Float3 color;

		public Point(Float3 location, Float3 normal, Float3? color = null)
		{
			this.location = location;
			this.normal = normal;
			this.color = color == null ? new Float3(1f, 0f, 0f) : color.Value;

			this.normal.Normalize();
		}
	}
	
	public struct Float3
	{
		public float x, y, z;

		public Float3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Returns false and leaves the vector unchanged for zero length or a non-finite inverse;
		/// (3,4,0) becomes (0.6,0.8,0).
		/// </summary>
		public bool Normalize()
		{
			float n = (float)Math.Sqrt(x * x + y * y + z * z);
			if (n == 0) return false;

			n = 1 / n;
			if (Single.IsNaN(n) || Single.IsInfinity(n)) return false;

			x *= n;
			y *= n;
			z *= n;

			return true;
		}
	}
}
