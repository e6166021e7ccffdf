// Stands in for the Unity engine: rigidbodies, colliders and the ray and sphere queries.
// A plain physics step: forces and gravity move bodies; there is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1;
		public bool useGravity = true;
		internal Vector3 force;

		public void AddForce(Vector3 force) => this.force += force;
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public Collider collider;
		internal float distance;
		public Rigidbody rigidbody => collider.attachedRigidbody;
	}

	public abstract class Collider : Component {
		// the Rigidbody on this object or the nearest parent's
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		// the radius of a sphere round transform.position that holds the collider
		internal abstract float bound { get; }
		// the collider's nearest point to p, p itself when inside
		internal abstract Vector3 closest(Vector3 p);
		internal abstract bool raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit);
		internal bool holds(Vector3 p) => (closest(p) - p).magnitude < 1e-4f;

		// local space: the object's own axes and scale
		internal Vector3 toLocal(Vector3 p) {
			Vector3 s = transform.lossyScale;
			return Vector3.Scale(new Vector3(1 / s.x, 1 / s.y, 1 / s.z), Quaternion.Inverse(transform.rotation) * (p - transform.position));
		}

		internal Vector3 toWorld(Vector3 p) => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, p);

		internal Vector3 closestInBox(Vector3 p, Vector3 min, Vector3 max) {
			Vector3 l = toLocal(p);
			return toWorld(new Vector3(Math.Clamp(l.x, min.x, max.x), Math.Clamp(l.y, min.y, max.y), Math.Clamp(l.z, min.z, max.z)));
		}

		// where a ray enters and leaves a local box, as distances along the world direction
		internal bool rayBox(Vector3 origin, Vector3 direction, float maxDistance, Vector3 min, Vector3 max, out float enter, out float leave, out Vector3 normal) {
			Vector3 o = toLocal(origin), d = toLocal(origin + direction) - o, n = Vector3.zero;
			enter = 0;
			leave = maxDistance;
			normal = n;
			for (int i = 0; i < 3; i++) {
				if (MathF.Abs(d[i]) < 1e-9f) {
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i], side = -1;
				if (t1 > t2) (t1, t2, side) = (t2, t1, 1);
				if (t1 > enter) {
					enter = t1;
					n = new Vector3(i == 0 ? side : 0, i == 1 ? side : 0, i == 2 ? side : 0);
				}
				leave = MathF.Min(leave, t2);
				if (enter > leave) return false;
			}
			Vector3 s = transform.lossyScale;
			normal = (transform.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
			return true;
		}

		internal RaycastHit hitAt(Vector3 point, Vector3 normal, Vector3 origin) =>
			new RaycastHit { point = point, normal = normal, collider = this, distance = (point - origin).magnitude };

		internal bool boxHit(Vector3 origin, Vector3 direction, float maxDistance, Vector3 min, Vector3 max, out RaycastHit hit) {
			hit = default;
			if (!rayBox(origin, direction, maxDistance, min, max, out float enter, out _, out Vector3 normal)) return false;
			hit = hitAt(origin + direction * enter, normal, origin);
			return true;
		}
	}

	/// <summary>
	/// Unity's BoxCollider also has a center offset; this one has none, so the box always sits
	/// centred on transform.position.
	/// </summary>
	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1, 1, 1);
		internal override float bound => Vector3.Scale(transform.lossyScale, size).magnitude / 2;
		internal override Vector3 closest(Vector3 p) => closestInBox(p, size / -2, size / 2);
		internal override bool raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) =>
			boxHit(origin, direction, maxDistance, size / -2, size / 2, out hit);
	}

	/// <summary>
	/// Unity's SphereCollider also has a center offset; this one has none, so the sphere always
	/// sits centred on transform.position.
	/// </summary>
	public class SphereCollider : Collider {
		public float radius = 0.5f;

		float worldRadius {
			get {
				Vector3 s = transform.lossyScale;
				return radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
			}
		}

		internal override float bound => worldRadius;

		internal override Vector3 closest(Vector3 p) {
			Vector3 c = transform.position, d = p - c;
			return d.magnitude <= worldRadius ? p : c + d.normalized * worldRadius;
		}

		internal override bool raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) {
			hit = default;
			Vector3 c = transform.position, oc = origin - c;
			float b = Vector3.Dot(oc, direction), disc = b * b - Vector3.Dot(oc, oc) + worldRadius * worldRadius;
			if (disc < 0) return false;
			float t = -b - MathF.Sqrt(disc);
			if (t < 0 || t > maxDistance) return false;
			Vector3 point = origin + direction * t;
			hit = hitAt(point, (point - c).normalized, origin);
			return true;
		}
	}

	// the box that bounds its mesh
	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		internal override float bound => MathF.Max(Vector3.Scale(transform.lossyScale, sharedMesh.min).magnitude, Vector3.Scale(transform.lossyScale, sharedMesh.max).magnitude);
		internal override Vector3 closest(Vector3 p) => closestInBox(p, sharedMesh.min, sharedMesh.max);
		internal override bool raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) =>
			boxHit(origin, direction, maxDistance, sharedMesh.min, sharedMesh.max, out hit);
	}

	// the ground under the terrain's surface
	public class TerrainCollider : Collider {
		public TerrainData terrainData;
		internal override float bound => terrainData.size.magnitude;

		internal override Vector3 closest(Vector3 p) {
			Vector3 l = p - transform.position, size = terrainData.size;
			l = new Vector3(Math.Clamp(l.x, 0, size.x), l.y, Math.Clamp(l.z, 0, size.z));
			float h = terrainData.height(l.x, l.z);
			return transform.position + new Vector3(l.x, MathF.Min(l.y, h), l.z);
		}

		// steps along the ray till it goes under the surface
		internal override bool raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) {
			hit = default;
			if (!rayBox(origin, direction, maxDistance, Vector3.zero, terrainData.size, out float enter, out float leave, out _)) return false;
			for (float t = enter; t < leave + 0.05f; t += 0.05f) {
				Vector3 l = origin + direction * MathF.Min(t, leave) - transform.position;
				float h = terrainData.height(l.x, l.z);
				if (l.y > h) continue;
				float e = 0.5f, slopeX = terrainData.height(l.x + e, l.z) - terrainData.height(l.x - e, l.z);
				float slopeZ = terrainData.height(l.x, l.z + e) - terrainData.height(l.x, l.z - e);
				hit = hitAt(transform.position + new Vector3(l.x, h, l.z), new Vector3(-slopeX, 2 * e, -slopeZ).normalized, origin);
				return true;
			}
			return false;
		}
	}

	public static class Physics {
		/// <summary>
		/// Gravity is fixed at -9.81 along y in this stub, while Unity's Physics.gravity is a
		/// settable vector with that value as its default.
		/// </summary>
		static readonly float gravity = -9.81f;

		// a collider that holds the ray's origin is not hit
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) {
			var hits = new List<RaycastHit>();
			direction = direction.normalized;
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
				Vector3 toCentre = c.transform.position - origin;
				float along = Math.Clamp(Vector3.Dot(toCentre, direction), 0, maxDistance);
				if ((toCentre - direction * along).magnitude > c.bound) continue;
				if (!c.holds(origin) && c.raycast(origin, direction, maxDistance, out RaycastHit hit)) hits.Add(hit);
			}
			return hits.ToArray();
		}

		// the nearest hit
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) {
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance);
			hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
			return hits.Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			var found = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if ((c.transform.position - position).magnitude <= radius + c.bound && (c.closest(position) - position).magnitude <= radius) found.Add(c);
			return found.ToArray();
		}

		// forces and gravity turn into velocity, and velocity moves the body
		internal static void step() {
			foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>()) {
				r.velocity += r.force / r.mass * Time.deltaTime;
				if (r.useGravity) r.velocity.y += gravity * Time.deltaTime;
				r.transform.position += r.velocity * Time.deltaTime;
				r.force = Vector3.zero;
			}
		}
	}
}
