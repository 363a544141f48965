// Stand-in for ScriptHookVDotNet's GTA.Math (v2 API): the vector BulletCam uses.
using System;

namespace GTA.Math
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public float DistanceTo(Vector3 position) {
			Vector3 d = position - this;
			return (float)System.Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
		}

		public static Vector3 Normalize(Vector3 vector) {
			float length = vector.DistanceTo(new Vector3());
			return length == 0f ? vector : vector / length;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }
		public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.X / f, a.Y / f, a.Z / f); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		/// <summary>
		/// Writes each value in brackets with at most two decimals, unlike ScriptHookVDotNet's
		/// Vector3, which writes X:, Y: and Z: labels.
		/// </summary>
		public override string ToString() {
			return String.Format("({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
		}
	}
}
