using System;
using System.Collections.Generic;
using System.Globalization;
using RenviRel.World.Streaming.Meta;
using UnityEngine;

namespace RenviRel.World.Streaming.Level
{
	/// <summary>
	/// The city's layout: which chunk lies on each raster cell and how it is turned. Raster x runs along world x,
	/// raster y along world z, and a chunk's centre is at its raster position times the chunk size.
	/// Each line of the layout text is a raster row (y = 0 first); its entries, "index" or "index:degrees",
	/// are the chunks of that row.
	/// </summary>
	public class ChunkLevel
	{
		private float[,] chunkRotations;

		public ChunkLevel( ChunkMetadataDB chunkMetadataDB, TextAsset levelLayout )
		{
			ChunkMetadataDB = chunkMetadataDB;

			List<string[]> rows = new List<string[]>();
			int width = 0;
			foreach ( string line in levelLayout.text.Split( '\n' ) )
			{
				string[] entries = line.Split( new[] { ' ', '\t', ',', '\r' }, StringSplitOptions.RemoveEmptyEntries );
				if ( entries.Length > 0 )
				{
					rows.Add( entries );
					width = Mathf.Max( width, entries.Length );
				}
			}

			LevelSize = new Vector2( width, rows.Count );
			ChunkIndices = new int[width, rows.Count];
			chunkRotations = new float[width, rows.Count];

			for ( int y = 0; y < rows.Count; y++ )
			{
				for ( int x = 0; x < rows[y].Length; x++ )
				{
					string[] parts = rows[y][x].Split( ':' );
					ChunkIndices[x, y] = int.Parse( parts[0], CultureInfo.InvariantCulture );
					if ( parts.Length > 1 )
						chunkRotations[x, y] = float.Parse( parts[1], CultureInfo.InvariantCulture );
				}
			}

			VisibilityMap = new ChunkVisibilityMap( this );
		}

		public ChunkMetadataDB ChunkMetadataDB { get; private set; }

		public int[,] ChunkIndices { get; private set; }

		public Vector2 LevelSize { get; private set; }

		public Vector3 ChunkSize { get { return ChunkMetadataDB.ChunkSize; } }

		public ChunkVisibilityMap VisibilityMap { get; private set; }

		public Vector2 GetRasterPosition( Vector3 worldPosition )
		{
			return new Vector2( Mathf.Floor( worldPosition.x / ChunkSize.x + .5f ), Mathf.Floor( worldPosition.z / ChunkSize.z + .5f ) );
		}

		public Vector3 GetWorldPosition( Vector2 rasterPos )
		{
			return new Vector3( rasterPos.x * ChunkSize.x, 0f, rasterPos.y * ChunkSize.z );
		}

		public bool IsPositionOnRaster( Vector2 rasterPos )
		{
			return rasterPos.x >= 0 && rasterPos.y >= 0 && rasterPos.x < LevelSize.x && rasterPos.y < LevelSize.y;
		}

		public Quaternion GetChunkRotation( int x, int y )
		{
			return Quaternion.Euler( 0f, chunkRotations[x, y], 0f );
		}

		public Quaternion GetChunkRotation( Vector2 rasterPos )
		{
			return GetChunkRotation( (int) rasterPos.x, (int) rasterPos.y );
		}

		public Quaternion GetCoordinateSystemRotation( float yAngle )
		{
			return Quaternion.Euler( 0f, yAngle, 0f );
		}

		public bool HasConnection( Vector2 rasterPos, Vector2 direction )
		{
			ChunkMetadata metadata = ChunkMetadataDB.GetChunkMetaData( ChunkIndices[(int) rasterPos.x, (int) rasterPos.y] );
			Quaternion rotation = GetChunkRotation( rasterPos );

			foreach ( Vector2 connection in metadata.Connections )
			{
				Vector3 d = rotation * new Vector3( connection.x, 0f, connection.y );
				if ( new Vector2( Mathf.RoundToInt( d.x ), Mathf.RoundToInt( d.z ) ) == direction )
					return true;
			}
			return false;
		}
	}
}
