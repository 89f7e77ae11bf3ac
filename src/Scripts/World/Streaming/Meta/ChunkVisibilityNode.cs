using UnityEngine;

namespace RenviRel.World.Streaming.Meta
{
	/// <summary>
	/// How many chunks can be seen from one chunk in each raster direction.
	/// </summary>
	public struct ChunkVisibilityNode
	{
		public byte[] Ranges;

		public byte GetRange( Vector2 direction )
		{
			return Ranges[ChunkVisibilityFormat.GetIndexByDirection( direction )];
		}
	}
}
