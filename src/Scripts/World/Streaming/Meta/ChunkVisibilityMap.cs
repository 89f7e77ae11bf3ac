using RenviRel.World.Streaming.Level;
using UnityEngine;

namespace RenviRel.World.Streaming.Meta
{
	/// <summary>
	/// The visibility of every chunk of a level: from a chunk one sees its neighbours, and further on
	/// as long as a road runs on through the chunks in that direction.
	/// </summary>
	public class ChunkVisibilityMap
	{
		private ChunkVisibilityNode[,] nodes;

		public ChunkVisibilityMap( ChunkLevel level )
		{
			int width = (int) level.LevelSize.x;
			int height = (int) level.LevelSize.y;
			int directionCount = ChunkVisibilityFormat.GetDirectionCount( );
			nodes = new ChunkVisibilityNode[width, height];

			for ( int x = 0; x < width; x++ )
			{
				for ( int y = 0; y < height; y++ )
				{
					byte[] ranges = new byte[directionCount];
					for ( byte i = 0; i < directionCount; i++ )
					{
						ranges[i] = GetRange( level, new Vector2( x, y ), ChunkVisibilityFormat.GetDirectionByIndex( i ) );
					}
					nodes[x, y] = new ChunkVisibilityNode { Ranges = ranges };
				}
			}
		}

		public ChunkVisibilityNode GetNode( Vector2 rasterPos )
		{
			return nodes[(int) rasterPos.x, (int) rasterPos.y];
		}

		private static byte GetRange( ChunkLevel level, Vector2 rasterPos, Vector2 direction )
		{
			byte range = 0;
			while ( range < byte.MaxValue )
			{
				Vector2 next = rasterPos + direction;
				if ( !level.IsPositionOnRaster( next ) )
					break;

				range++;
				if ( !level.HasConnection( rasterPos, direction ) || !level.HasConnection( next, -direction ) )
					break;

				rasterPos = next;
			}
			return range;
		}
	}
}
