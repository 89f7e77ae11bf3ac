using AwesomeEngine.Core.Managers;
using RenviRel.World.Streaming.Meta;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RenviRel.World.Streaming.Level
{
    /// <summary>
    /// Holds the connections of every chunk in the level. Can be used to query the connections of a given chunk.
    /// </summary>
    public class ChunkConnectionMap
    {
        #region Public Members

        /// <summary>
        /// Indexed [x, y] by raster cell; null until Build runs.
        /// </summary>
        public ChunkConnectionNode[,] connections;
		private ChunkLevel level;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ChunkConnectionMap"/> class.
        /// </summary>
        public ChunkConnectionMap( ChunkLevel level )
        {
			this.level = level;
        }

        #endregion

        /// <summary>
        /// Builds the connection map.
        /// </summary>
        public void Build()
        {
			Debug.Log("Building chunk connection map...");
            Stopwatch timer = new Stopwatch();
			timer.Start();

			// One node per raster cell, built from that chunk's metadata turned by its placement
			// rotation.
			connections = new ChunkConnectionNode[(int) level.LevelSize.x, (int) level.LevelSize.y];

			for (int x = 0; x < level.LevelSize.x; x++)
			{
				for (int y = 0; y < level.LevelSize.y; y++)
				{
					int chunkIndex = level.ChunkIndices[x, y];
					Quaternion chunkRotation = level.GetChunkRotation(x, y);
					ChunkMetadata chunkMetadata = level.ChunkMetadataDB.GetChunkMetaData(chunkIndex);
					ChunkConnectionNode connectionNode = new ChunkConnectionNode(chunkMetadata, chunkRotation);
					connections[x, y] = connectionNode;
				}
			}

			timer.Stop();
			Debug.Log("Chunk connection map built in " + timer.ElapsedMilliseconds + " ms.");
        }

		/// <summary>
        /// Gets the connections by position.
        /// </summary>
        /// <param name="position">Position.</param>
        public ChunkConnectionNode GetConnections( Vector2 position )
        {
            // Fractional coordinates are truncated toward zero, so (2.7, 1) reads [2, 1]. Cells
            // outside LevelSize throw IndexOutOfRangeException.
            return GetConnections( (int) position.x, (int) position.y );
        }

        /// <summary>
        /// Gets the connections by position.
        /// </summary>
        /// <param name="x">The x component.</param>
        /// <param name="y">The y component.</param>
        public ChunkConnectionNode GetConnections( int x, int y )
        {
            return connections[x, y];
        }
    }
}
