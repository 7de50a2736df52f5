// What the scene and prefab files would hold, as far as a job's code counts or probes it (DESIGN.md: Skeletons).
using System;
using UnityEngine;

namespace Host
{
	public static class Skeletons
	{
		/// <summary>The skeleton of a scene: its root script and the children that the code counts.</summary>
		public static Skeleton ForScene(string scene, Type script)
		{
			Skeleton skeleton = new Skeleton(script);
			return skeleton;
		}

		/// <summary>Prefabs whose root script or children the code expects.</summary>
		public static void RegisterPrefabs()
		{
		}
	}
}
