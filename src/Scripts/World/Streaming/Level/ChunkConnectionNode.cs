/*
 * Builds a per-direction boolean table from a chunk's metadata connections, rotated to the chunk's
 * placement. HasConnection then looks a direction up through its ChunkVisibilityFormat index.
 */
using RenviRel.World.Streaming.Meta;
using UnityEngine;

namespace RenviRel.World.Streaming.Level
{
    /// <summary>
    /// Node inside the chunk connection map.
    /// </summary>
    public struct ChunkConnectionNode
	{
		public bool[] Connections;

		public ChunkConnectionNode(ChunkMetadata chunkMetadata, Quaternion rotation)
		{
			int directions = ChunkVisibilityFormat.GetDirectionCount();
			Connections = new bool[directions];

			for (int i = 0; i < chunkMetadata.Connections.Count; i++)
			{
				// Get connection from metadata
				Vector2 c = chunkMetadata.Connections[i];
				Vector3 d = (rotation * new Vector3(c.x, 0, c.y));
				// The z result is negated into y: with no rotation, connection (0,1) gives
				// d=(0,0,1) and dir=(0,-1).
				Vector2 dir = new Vector2(Mathf.RoundToInt(d.x), -Mathf.RoundToInt(d.z));

				// Verify connection
				if (!ChunkVisibilityFormat.HasDirection(dir))
				{
					Debug.LogWarning("Unable to rotate connection " + c + " of chunk " + chunkMetadata.Name + ".");
					// The rotated direction has no index, so this connection's slot stays false.
					continue;
				}

				// Convert direction to index
				byte index = ChunkVisibilityFormat.GetIndexByDirection(dir);

				// Set connection
				Connections[index] = true;
			}
		}

		public bool HasConnection(Vector2 connection)
		{
			byte mask = ChunkVisibilityFormat.GetIndexByDirection(connection);
			return Connections[mask];
		}
	}
}
