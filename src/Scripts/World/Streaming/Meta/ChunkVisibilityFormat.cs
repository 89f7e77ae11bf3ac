using System;
using UnityEngine;

namespace RenviRel.World.Streaming.Meta
{
	/// <summary>
	/// The raster directions the visibility and connection data are kept for, and their indices.
	/// </summary>
	public static class ChunkVisibilityFormat
	{
		private static readonly Vector2[] directions =
		{
			new Vector2( 0f, 1f ),
			new Vector2( 1f, 0f ),
			new Vector2( 0f, -1f ),
			new Vector2( -1f, 0f )
		};

		public static int GetDirectionCount( )
		{
			return directions.Length;
		}

		public static Vector2 GetDirectionByIndex( byte index )
		{
			return directions[index];
		}

		public static bool HasDirection( Vector2 direction )
		{
			return Array.IndexOf( directions, direction ) != -1;
		}

		public static byte GetIndexByDirection( Vector2 direction )
		{
			return (byte) Array.IndexOf( directions, direction );
		}
	}
}
