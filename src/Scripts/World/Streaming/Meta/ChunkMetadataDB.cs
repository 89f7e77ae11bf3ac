using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.World.Streaming.Meta
{
	/// <summary>
	/// The metadata of every chunk scene, by chunk index, and the size all chunks share.
	/// </summary>
	public class ChunkMetadataDB : ScriptableObject
	{
		public Vector3 ChunkSize = new Vector3( 100f, 100f, 100f );
		public List<ChunkMetadata> Chunks = new List<ChunkMetadata>();

		public ChunkMetadata GetChunkMetaData( int chunkIndex )
		{
			return Chunks[chunkIndex];
		}
	}
}
