using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.World.Streaming.Meta
{
	/// <summary>
	/// Describes one chunk scene: its name and the directions (in chunk space) its roads leave it.
	/// </summary>
	[Serializable]
	public class ChunkMetadata
	{
		public string Name;
		public List<Vector2> Connections = new List<Vector2>();
	}
}
