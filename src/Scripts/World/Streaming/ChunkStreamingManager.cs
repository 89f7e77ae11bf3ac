using UnityEngine;
using System;
using System.Collections;
using AwesomeEngine.Core.Managers;
using AwesomeEngine.Gameplay;
using AwesomeEngine.World;
using System.Collections.Generic;
using RenviRel.World.Streaming.Level;
using RenviRel.World.Streaming.Meta;
using System.Text;

namespace RenviRel.World.Streaming
{
	/// <summary>
	/// Manages loading and unloading of chunks according to player position.
	/// </summary>
	public class ChunkStreamingManager : Manager<ChunkStreamingManager>
	{
		#region Public Delegaates

		/// <summary>
		/// Raised from DestroyChunk before the chunk's GameObject is destroyed, so handlers can
		/// still read the chunk.
		/// </summary>
		public delegate void DestroyEventHandler(Chunk chunk, Vector2 chunkPos);
		public delegate void StreamingEventHandler( );

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the chunk level.
		/// </summary>
		/// <value>The level.</value>
		public ChunkLevel Level { get { return level; } }

		/// <summary>
		/// TextAsset containing the city's chunk level data.
		/// </summary>
		public TextAsset LevelLayout = null;

		/// <summary>
		/// Metadata database.
		/// </summary>
		[SerializeField]
		public ChunkMetadataDB ChunkMetadataDB;

		/// <summary>
		/// Seconds that pass beteen chunk loadings.
		/// </summary>
		public float ChunkLoadInterval = .5f;

		/// <summary>
		/// Defines the chunk loading thread priority.
		/// </summary>
		public ThreadPriority ChunkLoadPriority = ThreadPriority.Normal;

		/// <summary>
		/// If a chunk's distance from the players chunk exceeds this value, it'll be deleted.
		/// </summary>
		public int ChunkDeletionDistance = 2;

		/// <summary>
		/// Delay between checking if chunks need to be deleted.
		/// </summary>
		public float ChunkDeletionInterval = .2f;

        /// <summary>
        /// Whether the main player is used as the streaming target.
        /// </summary>
        public bool TargetPlayer = true;

        /// <summary>
        /// The target transform for streaming. Default is the player, alterntivly a freeroam camera.
        /// </summary>
        /// <value>The target.</value>
        public Transform Target
		{
			get { return target; }
			// Setting the target snaps TargetPosOnRaster to the target's cell right away.
			// UpdateVisibilityInterval then sees no cell change and reruns visibility only if the
			// look direction changed. Level must already exist and the value must not be null,
			// since target.position is read here.
			set
			{
				target = value;
				TargetPosOnRaster = Level.GetRasterPosition(target.position);
				OnTargetChanged( );
			}
		}

		/// <summary>
		/// Indicates wheter this manager successfully loaded all chunks nearby the target.
		/// </summary>
		public bool InitialChunksLoaded { get; protected set; }

		/// <summary>
		/// Pending chunk spawns. The chunk will spawn when the chunk enters storage.
		/// </summary>
		public HashSet<Vector2> PendingChunkSpawns { get { return pendingChunkSpawns; } }

		/// <summary>
		/// Position of the target on the chunk raster.
		/// </summary>
		public Vector2 TargetPosOnRaster { get; protected set; }

		#region Debug Properties

		/// <summary>
		/// Draw some test spheres.
		/// </summary>
		public bool DrawTestSpheres = false;

		/// <summary>
		/// Draw areas where the system has decided to send the chunks to sleep.
		/// </summary>
		public bool DrawSleepingChunks = false;

		/// <summary>
		/// Artifically forces the game to load every single chunk. Use with caution!
		/// </summary>
		public bool TestLoadAllChunks = false;

		#endregion

		#endregion
		#region Public Events

		/// <summary>
		/// Invoked when all pending chunks have been loaded.
		/// </summary>
        public event StreamingEventHandler OnChunksLoaded;

		/// <summary>
		/// Invoked when a chunk is about to be destroyed.
		/// </summary>
        public event DestroyEventHandler OnChunkDestroyPending;

		#endregion

		#region Private class members

		// The chunk level
		private ChunkLevel level;

		// The target to calculate chunk spawns
		private Transform target = null;

		// Current delay between visibility checks
		private float currentVismapTime = 0f;

		// Current load delay
		private float currentChunkLoadTime = 0f;

		// Locks chunk loading (waits for scene loading)
		private bool chunkLoadLocked = false;

		// Current destroy delay
		private float currentDestroyTime = 0f;

		// Indicates wheter the timer has fired and the unity can now destroy unused chunks
		private bool chunkDestroyReady = false;

		// All chunks pending for spawn
		private HashSet<Vector2> pendingChunkSpawns = new HashSet<Vector2>();

		// Manages new chunks
		protected Queue<Chunk> newlyRegisteredChunks = new Queue<Chunk>();

		// Chunks currently being loaded (queued on remove pending)
		private HashSet<Vector2> chunksCurrentlyLoading = new HashSet<Vector2>();

		// Active chunks managed by this component
		private Dictionary<Vector2, Chunk> activeChunks = new Dictionary<Vector2, Chunk>();

		// Inactive chunks that are still loaded but desired to be unloaded eventually
		private Dictionary<Vector2, Chunk> sleepingChunks = new Dictionary<Vector2, Chunk>();

		// Used to set up new registrations
		private Dictionary<Vector2, Chunk> activeChunksBuffer = new Dictionary<Vector2, Chunk>(20);

		// Outdated pending chunks
		private List<Vector2> pendingChunkCleanupBuffer = new List<Vector2>(20);

		// Diff of old an new lightmaps
		private Dictionary<int, LightmapData> lightmapDiffBuffer = new Dictionary<int, LightmapData>(5);

		// Level lightmap index translation
		private Dictionary<int, int> lightmapIndexTranslationBuffer = new Dictionary<int, int>(30);

		// Cached camera properties
		private float lastCamFov = 0f;
		private float lastCamFarClip = 0f;
		private float circularCameraRange = 0f;

		// Colliders that are beeing spawned when loading in new chunks
		private Transform transformColliders;
		/// <summary>
		/// Placeholder colliders keyed by raster cell. They are created when a chunk is queued and
		/// destroyed in RemoveFromPendingChunks.
		/// </summary>
		private Dictionary<Vector2, Collider> colliders = new Dictionary<Vector2, Collider>();

		// Game objects registered to chunks to make them appear when entering the chunk
		private Dictionary<Vector2, List<GameObject>> gameObjectsPerChunks = new Dictionary<Vector2, List<GameObject>>();
		/// <summary>
		/// Reverse lookup of the cell each object was bucketed under. It rejects duplicate
		/// registrations and finds the bucket on removal.
		/// </summary>
		private Dictionary<GameObject, Vector2> gameObjectRegistry = new Dictionary<GameObject, Vector2>();

		// Visibility map
		private HashSet<Vector2> visibilityMap = new HashSet<Vector2>();
		/// <summary>
		/// 255 is never produced by the quantized yaw (0, 90, 180, 270 or 360), so the first update
		/// with a target always rebuilds visibility.
		/// </summary>
		private int targetLookDir = 255;
		/// <summary>
		/// Maps each direction, in the target's look space, to the most chunks visible that way.
		/// Forward reaches two chunks; sideways and backward reach one.
		/// </summary>
		private Dictionary<Vector2, byte> visibilityDirections = new Dictionary<Vector2, byte>
		{
			{ new Vector2(1f, 0f), 1 },
			{ new Vector2(-1f, 0f), 1 },
			{ new Vector2(0f, 1f), 2 },
			{ new Vector2(0f, -1f), 1 },
		};

		#endregion
		#region Awake and Start

		protected override void AwakeManager()
		{
            Initialize();
		}

		/// <summary>
		/// Order matters. The camera range must be cached before the range check, and Level is
		/// created last, so nothing before it may touch Level or Target.
		/// </summary>
		protected virtual void Initialize()
		{
			// Cache property scan
			OnCameraPropertiesChanged( Camera.main );

			// Warnings
			if ( ChunkDeletionInterval > ChunkLoadInterval )
			{
				Debug.LogWarning( "Chunk deletion interval exceeds the chunk load interval. This can cause chunks to be deleted too slowly which could result in memory problems. Setting chunk deletion interval to " + ChunkLoadInterval + "." );
				// At most one chunk is deleted per deletion interval and one loaded per load
				// interval. Keeping deletion no slower than loading stops sleeping chunks from
				// piling up.
				ChunkDeletionInterval = ChunkLoadInterval;
			}

			// Calculate visiblity map
			byte forwardVisibilityMask = visibilityDirections[ new Vector2( 0f, 1f ) ];
			// Forward reach in metres: chunk depth 50 with a forward depth of 2 gives 100.
			float forwardVisibilityDistance = ChunkMetadataDB.ChunkSize.z * forwardVisibilityMask;
			if ( circularCameraRange > forwardVisibilityDistance )
			{
				Debug.LogWarning( "Camera range (" + circularCameraRange + "m) is larger than the forward visibility range (" + forwardVisibilityDistance + "m). Consider lowering the far clipping distance of the main camera to reduce pop-in." );
			}

			// Snap colliders from now on
			transformColliders = VerifyTransformChild( transform, "Colliders" );

			// Unity settings
			Application.backgroundLoadingPriority = ChunkLoadPriority;

			// Parse level data
			level = new ChunkLevel( ChunkMetadataDB, LevelLayout );

			// Off-raster marker until a target is assigned.
			TargetPosOnRaster = new Vector2( -1, -1 );
		}

	#endregion
	#region Update

		/// <summary>
		/// Sleeping chunks are processed before visibility is rebuilt, so a chunk put to sleep this
		/// frame is considered for deletion on the next frame at the earliest.
		/// </summary>
		protected override void UpdateManager( )
		{
			UpdateSleepingChunks( );
			UpdateVisibilityInterval( );
			UpdateChunkInterval( );
		}

		/// <summary>
		/// Updates the visibility of the chunks around the target.
		/// </summary>
		private void UpdateVisibilityInterval( )
		{
            Player mainPlayer = WorldManager.Instance.MainPlayer;
            if(TargetPlayer && mainPlayer != null)
            {
                Transform t = mainPlayer.GetTransform();
                if (Target != t)
                {
                    // Assigning through the property also recomputes TargetPosOnRaster and enables
                    // prop physics on the target's chunk.
                    Target = mainPlayer.GetTransform();
                }
            }

				if ( Target == null ) return;

				// Update visibility map
				Vector2 renderTargetOnRaster = Level.GetRasterPosition( Target.position );

				// Snaps yaw to the nearest quarter turn by adding 45 and integer-dividing by 90.
				// Yaw 130 gives 175, and 175 / 90 = 1, so 90. Yaw 320 gives 365, wrapped to 5, so
				// 0. A yaw of exactly 315 gives 360.
				float rotY = Target.rotation.eulerAngles.y + 45f;
				if(rotY > 360f) rotY -= 360f;
				int yAxis = (int)(rotY) / 90 * 90;

				int prevTargetLookDir = targetLookDir;
				targetLookDir = yAxis;

				// Visibility is rebuilt only when the cell or the quantized direction changes, not
				// every frame.
				if ( renderTargetOnRaster != TargetPosOnRaster || targetLookDir != prevTargetLookDir )
				{
					UpdateVisibility( renderTargetOnRaster );
				}

				// Update target position
				if ( renderTargetOnRaster != TargetPosOnRaster )
				{
					Vector2 lastPosition = TargetPosOnRaster;
					TargetPosOnRaster = renderTargetOnRaster;

					OnChunkEntered( renderTargetOnRaster, lastPosition );
				}
		}

		/// <summary>
		/// Prop physics runs only in the target's current chunk. GetChunk sees active chunks only,
		/// so a chunk still loading or asleep is skipped here.
		/// </summary>
		private void OnChunkEntered( Vector2 chunkPos, Vector2 previousChunkPos )
		{
			Chunk prevChunk = GetChunk( previousChunkPos );
            if (prevChunk != null)
            {
                prevChunk.SetPropPhysicsEnabled(false);
            }

			Chunk currentChunk = GetChunk( chunkPos );
            if (currentChunk != null)
            {
                currentChunk.SetPropPhysicsEnabled(true);
            }
		}

		/// <summary>
		/// Manages visibilty among the level
		/// </summary>
		private void UpdateVisibility( Vector2 rasterPos )
		{
			// With no target the map stays empty, and CompareVisibilityMaps then puts every active
			// chunk to sleep.
			visibilityMap.Clear( );

			if ( Target != null )
			{
				UpdateCameraRelated( );
				UpdateVisibilityMap( rasterPos );
			}

			CompareVisibilityMaps( );
        }

		private void UpdateCameraRelated( )
		{
			Camera cam = Camera.main;
			float fov = cam.fieldOfView;
			float farClip = cam.farClipPlane;

			// Exact float comparison: the cached range is recomputed only when the camera's FOV or
			// far clip actually changed.
			if ( lastCamFov != fov || lastCamFarClip != farClip )
			{
				OnCameraPropertiesChanged( cam );

				lastCamFov = fov;
				lastCamFarClip = farClip;
			}
		}

		// Updates the visibility map around the given raster position
		private void UpdateVisibilityMap( Vector2 rasterPos )
		{
			if ( TestLoadAllChunks )
			{
				// Debug path: every raster cell is marked visible regardless of target position or
				// direction.
				for ( int x = 0; x < Level.LevelSize.x; x++ )
				{
					for ( int y = 0; y < Level.LevelSize.y; y++ )
					{
						Vector2 newMask = new Vector2( x, y );
						RegisterVisibilityMapPosition( newMask );
					}
				}
				return;
			}

			// Invalid target! Nothing visible.
			if ( !Level.IsPositionOnRaster( rasterPos ) ) return;

			// Register own position (nescessary?)
			RegisterVisibilityMapPosition( new Vector2( rasterPos.x, rasterPos.y ) );

			ChunkVisibilityMap vismap = Level.VisibilityMap;
			ChunkVisibilityNode visibility = vismap.GetNode( rasterPos );

			// Get Quaternion to translate the visibility mask into world space
			Quaternion rotation = Level.GetCoordinateSystemRotation( targetLookDir );

			// Iterate the forward, backward, left, and right directions of the visibility bool
			foreach ( KeyValuePair<Vector2, byte> pair in visibilityDirections )
			{
				Vector2 mask = pair.Key;
				byte maxVisibility = pair.Value;

				// Translate mask into visibility space
				Vector3 worldMask = rotation * new Vector3( mask.x, 0f, mask.y );
				// Rounding strips the rotation's float error, so the mask stays an integer step
				// such as (0, 1) or (-1, 0).
				Vector2 translated = new Vector2( Mathf.RoundToInt( worldMask.x ), Mathf.RoundToInt( worldMask.z ) );

				// Read visibility depth
				byte depth = visibility.GetRange( translated );
				// Starts at 1 because the target's own cell is registered above. It stops at the
				// smaller of the node's range in that direction and the per-direction cap. A
				// forward range of 3 with a cap of 2 marks the cells one and two steps ahead.
				for ( byte i = 1; i <= depth && i <= maxVisibility; i++ )
				{
					// Calculate visibility in that direction
					Vector2 result = translated * i;

					// Tranlsate result into raster space and register the position as visible
					Vector2 visibilityRaster = rasterPos + result;
					RegisterVisibilityMapPosition( visibilityRaster );
				}
			}
		}

		/// <summary>
		/// Uses the unquantized yaw, unlike UpdateVisibilityMap, which uses targetLookDir. Needs a
		/// non-null Target.
		/// </summary>
		public Vector2 ConvertRasterMask( Vector2 mask )
		{
			// Get Quaternion to translate the visibility mask into world space
			float rot = Target.transform.rotation.eulerAngles.y;
			Quaternion rotation = Level.GetCoordinateSystemRotation( rot );

			// Translate mask into visibility space
			Vector3 worldMask = rotation * new Vector3( mask.x, 0f, mask.y );
			return new Vector2( Mathf.RoundToInt( worldMask.x ), Mathf.RoundToInt( worldMask.z ) );
		}
		

		// Compares the visibility maps and commands the chunk loader to load a new chunk or remove an outdated chunk
		private void CompareVisibilityMaps( )
		{
			// Iterate visibility map and load chunk
			foreach ( Vector2 pos in visibilityMap )
			{
				// Chunk active? Reassign & remove to skip while unloading
				if ( activeChunks.ContainsKey( pos ) )
				{
					// Still-visible chunks move to the buffer, so whatever remains in activeChunks
					// afterwards is exactly the set that left view.
					activeChunksBuffer[pos] = activeChunks[pos];
					activeChunks.Remove( pos );
				}
				// Chunk not active or loaded? Load it!
				else if ( !IsChunkLoadPending( pos ) && !IsChunkLoading( pos ) )
				{
					// A sleeping chunk lands here too, since it is not in activeChunks. LoadChunk
					// later wakes it instead of loading its scene.
					EnqueueChunkForLoading( pos );
				}
			}

			// Iterate old visibility map and unload chunks
			foreach ( KeyValuePair<Vector2, Chunk> kvp in activeChunks )
			{
				Vector2 chunkPos = kvp.Key;
				// Must run before activeChunks is cleared, because EnqueueSleepingChunk looks the
				// chunk up there.
				EnqueueSleepingChunk( chunkPos );
			}

			// Update assigns
			activeChunks.Clear( );
			// The dictionaries are swapped rather than copied, so both are reused on every
			// rebuild.
			Dictionary<Vector2, Chunk> buffer = activeChunks;
			activeChunks = activeChunksBuffer;
			activeChunksBuffer = buffer;
		}

		private void RegisterVisibilityMapPosition( Vector2 chunkRasterPos )
		{
			// Bail out if position already defined
			if ( visibilityMap.Contains( chunkRasterPos ) ) return;

			// Register if chunk is there
			if ( Level.IsPositionOnRaster( chunkRasterPos ) )
				visibilityMap.Add( chunkRasterPos );
		}

		#endregion
		#region Sleeping Chunks

		private void UpdateSleepingChunks( )
		{
			// Update deletion interval
			if ( !chunkDestroyReady )
			{
				// The timer runs only while not ready. Once ready it stays ready until a chunk is
				// actually destroyed.
				if ( ( currentDestroyTime += Time.deltaTime ) >= ChunkDeletionInterval )
				{
					chunkDestroyReady = true;
					currentDestroyTime = 0;
				}
			}

			// Update sleeping chunks and get rid of them when it is worth it
			if ( sleepingChunks.Count > 0 )
			{
				// Delete chunks
				List<Vector2> outdatedChunks = new List<Vector2>( sleepingChunks.Count );
				foreach ( KeyValuePair<Vector2, Chunk> pair in sleepingChunks )
				{
					Chunk chunk = pair.Value;
					Vector2 chunkPos = pair.Key;

					// Euclidean distance in cells, rounded up. From (0,0) to (2,1) is 2.24, so 3,
					// which exceeds a deletion distance of 2.
					float chunkDistance = Mathf.CeilToInt( Vector2.Distance( TargetPosOnRaster, chunkPos ) );
					// At most one chunk is destroyed per interval: the first destroy clears
					// chunkDestroyReady, which blocks the rest of the loop.
					if ( chunkDistance > ChunkDeletionDistance && chunkDestroyReady )
					{
						// Shred it!
						DestroyChunk( chunkPos, chunk );
						// Removal is deferred because a dictionary cannot be modified while it is
						// enumerated.
						outdatedChunks.Add( chunkPos );

						// Wait more
						chunkDestroyReady = false;
					}
				}

				// Get rid of unused old entries
				if ( outdatedChunks.Count > 0 )
				{
					for ( int i = 0; i < outdatedChunks.Count; i++ )
					{
						sleepingChunks.Remove( outdatedChunks[i] );
					}
				}
			}
		}

		#endregion
		#region Chunk Loading

		private void UpdateChunkInterval( )
		{
			// At most one load starts per interval. The timer keeps accumulating while an async
			// load holds the lock, so the next load starts on the first frame after release.
			if ( ( currentChunkLoadTime += Time.deltaTime ) < ChunkLoadInterval || chunkLoadLocked ) return;

			currentChunkLoadTime = 0f;

			UpdateChunkLoading( );
		}

		private void UpdateChunkLoading( )
		{
			// Spawns that left the visibility map are dropped first so they cannot be picked
			// below.
			CleanupPendingChunks( );

			// Nothing pending...
			if ( pendingChunkSpawns.Count <= 0 )
				return;

		    // Analyze angle of pending spawns to target direction
		    Vector2 toLoad = Vector2.zero;
		    float lowestAngle = float.MaxValue;

		    // Picks the pending chunk with the smallest angle to the target's forward vector, so
		    // chunks in front load first. Ties keep the first one enumerated.
		    foreach ( Vector2 spawn in pendingChunkSpawns )
		    {
		        Vector3 chunkPos = Level.GetWorldPosition( spawn );
		        Vector3 chunkDir = chunkPos - Target.position;

		        float angle = Vector3.Angle( Target.forward, chunkDir );
		        if ( angle < lowestAngle )
		        {
		            lowestAngle = angle;
		            toLoad = spawn;
		        }
		    }

		    pendingChunkSpawns.Remove( toLoad );
		    LoadChunk( toLoad );
		}

		private void EnqueueChunkForLoading( Vector2 chunkRasterPos )
		{
			if ( IsChunkLoadPending( chunkRasterPos ) )
			{
				Debug.LogWarning( "Ignoring chunk load because it is already loading (" + chunkRasterPos + ")." );
				return;
			}

			// A thin kinematic collider covers the chunk's footprint at its world position and
			// gives ground there until the chunk is loaded or the spawn is cancelled.
			GameObject colliderObj = new GameObject( "Collider_" + chunkRasterPos.x + "_" + chunkRasterPos.y );
			colliderObj.transform.position = Level.GetWorldPosition( chunkRasterPos );
			colliderObj.transform.parent = transformColliders;

			Rigidbody rb = colliderObj.AddComponent<Rigidbody>( );
			rb.isKinematic = true;
			rb.useGravity = false;

			BoxCollider collider = colliderObj.AddComponent<BoxCollider>( );
			collider.size = new Vector3( Level.ChunkSize.x, .1f, Level.ChunkSize.z );
			colliders[chunkRasterPos] = collider;

			// Spawn that chunk!
			pendingChunkSpawns.Add( chunkRasterPos );
		}

		/// <summary>
		/// Loads or rebuilds the specified chunk on the respective location.
		/// </summary>
		/// <param name="chunkPos">Chunk position.</param>
		private void LoadChunk( Vector2 chunkPos )
		{
			// A chunk still kept asleep is reused as is, with no scene load and no lock.
			if ( sleepingChunks.ContainsKey( chunkPos ) )
			{
				AwakeSleepingChunk( chunkPos );
				RemoveFromPendingChunks( chunkPos );
				return;
			}

			// Mark as loading
			chunksCurrentlyLoading.Add( chunkPos );

			// Asynchornously load chunk data
			StartCoroutine( AsyncLoadChunk( chunkPos ) );
		}

		/// <summary>
		/// chunkLoadLocked is held for the whole load, so only one chunk scene is in flight. The
		/// position stays in chunksCurrentlyLoading meanwhile, so CompareVisibilityMaps does not
		/// queue it again.
		/// </summary>
		private IEnumerator AsyncLoadChunk( Vector2 chunkPos )
		{
			chunkLoadLocked = true;

			int chunkIndex = Level.ChunkIndices[(int) chunkPos.x, (int) chunkPos.y];
			// Chunk index 12 loads the scene "Chunk12".
			string chunkSceneName = "Chunk" + chunkIndex;
			// Captured before the additive load, which appends the chunk scene's lightmaps.
			// FixLightmaps diffs against this array.
			LightmapData[] oldLightmaps = LightmapSettings.lightmaps;
			AsyncOperation async = Application.LoadLevelAdditiveAsync( chunkSceneName );

			// Wait for completion
			yield return async;

			// Check desync (also shouldn't happen)
			if ( newlyRegisteredChunks.Count > 1 )
			{
				// One Chunk is expected to register through RegisterNewChunkInstance during each
				// load. Extra ones stay queued and are dequeued by later loads.
				Debug.LogWarning( "Chunk load desync detected. Did you manually add a Chunk to the scene?" );
			}

			// Chunk load failed
			if ( newlyRegisteredChunks.Count == 0 )
			{
				Debug.LogError( "Unable to find chunk in scene \"" + chunkSceneName + "\"." );
			}
			// Load chunk
			else
			{
				Chunk chunk = newlyRegisteredChunks.Dequeue( );

				// Remove pending chunk queue
				RemoveFromPendingChunks( chunkPos );

				// Chunk outdated?
				if ( !visibilityMap.Contains( chunkPos ) )
				{
					// The target moved on during the load, so the chunk is discarded rather than
					// kept asleep.
					Destroy( chunk.gameObject );
				}
				// Chunk format working
				else
				{
					OnChunkLoaded( chunk, chunkPos );

					// Runs after OnChunkLoaded and before the chunk becomes active.
					FixLightmaps( chunk, oldLightmaps );

					// Assign chunk
					activeChunks[chunkPos] = chunk;
				}
			}

			// Return from async loader
			chunksCurrentlyLoading.Remove( chunkPos );
			chunkLoadLocked = false;

			// Fire event
			if ( pendingChunkSpawns.Count == 0 )
			{
				// Set whenever the pending set empties after a load, including a load that found
				// no chunk.
				InitialChunksLoaded = true;
				if ( OnChunksLoaded != null )
					OnChunksLoaded( );
			}
		}

		// Called when the chunk manager loaded a chunk successfully
		private void OnChunkLoaded( Chunk chunk, Vector2 chunkPos )
		{
			int chunkIndex = Level.ChunkIndices[(int) chunkPos.x, (int) chunkPos.y];

			chunk.SetRotation( Level.GetChunkRotation( chunkPos ) );
			chunk.SetPosition( Level.GetWorldPosition( chunkPos ) );
			chunk.name = "Chunk(" + chunkPos.x + ":" + chunkPos.y + ")-" + "index" + chunkIndex;

			chunk.SetVisible( true );
			chunk.SetEnvironmentPhysicsEnabled( true );

			// Spawn and register objects
			if ( gameObjectsPerChunks.ContainsKey( chunkPos ) )
			{
				List<GameObject> gos = gameObjectsPerChunks[chunkPos];
				foreach(GameObject go in gos)
				{
					// Registered objects are shown again only on load, not on waking. Sleeping
					// never hides them.
					go.gameObject.SetActive(true);
				}
			}
		}

		private void OnChunkDestroyed(Vector2 chunkPos)
		{
			if(gameObjectsPerChunks.ContainsKey(chunkPos))
			{
				List<GameObject> gos = gameObjectsPerChunks[chunkPos];
				foreach(GameObject go in gos)
				{
					// Hidden, not destroyed; they reappear if the chunk is loaded again.
					go.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Cleans up the pending chunks.
		/// </summary>
		private void CleanupPendingChunks( )
		{
			if ( pendingChunkSpawns.Count == 0 ) return;

			// Assign pending for removal
			pendingChunkCleanupBuffer.Clear();
			foreach ( Vector2 pos in pendingChunkSpawns )
			{
				if ( !visibilityMap.Contains( pos ) )
				{
					pendingChunkCleanupBuffer.Add( pos );
				}
			}

			// Remove cleanup pending
			if ( pendingChunkCleanupBuffer.Count > 0 )
			{
				foreach ( Vector2 pos in pendingChunkCleanupBuffer )
				{
					RemoveFromPendingChunks( pos );
				}
			}
			pendingChunkCleanupBuffer.Clear();
		}

		// Cancels a pending chunk spawn
		private void RemoveFromPendingChunks( Vector2 chunkPos )
		{
			// Remove from pending list
			if ( pendingChunkSpawns.Contains( chunkPos ) )
				pendingChunkSpawns.Remove( chunkPos );

			// Destroy collider
			if ( colliders.ContainsKey( chunkPos ) )
			{
				Collider collider = colliders[chunkPos];
				collider.enabled = false;
				// Disabled first because Destroy only takes effect at the end of the frame.
				Destroy( collider.gameObject );
			}
		}

		#endregion
		#region Chunk registry

		/// <summary>
		/// Called by Chunk components when a new chunk has been registered (i.e. by a new unity scene being loaded).
		/// </summary>
		/// <param name="chunk">Newly registered chunk component.</param>
		public void RegisterNewChunkInstance( Chunk chunk )
		{
			// Dequeued in AsyncLoadChunk. Registration order decides which load receives which
			// chunk.
			newlyRegisteredChunks.Enqueue( chunk );
		}

		/// <summary>
		/// Determines whether this chunk is awaiting spanws
		/// </summary>
		/// <returns><c>true</c> if this instance is chunk load pending the specified chunkPos; otherwise, <c>false</c>.</returns>
		/// <param name="chunkPos">The position to check on raster.</param>
		public bool IsChunkLoadPending( Vector2 chunkPos )
		{
			return pendingChunkSpawns.Contains( chunkPos );
		}

		/// <summary>
		/// Determines whether this chunk is currently being loaded (within the async callback).
		/// </summary>
		/// <returns><c>true</c> if the chunk at the specified chunkPos is currently loading; otherwise, <c>false</c>.</returns>
		/// <param name="chunkPos">The position to check on raster.</param>
		public bool IsChunkLoading( Vector2 chunkPos )
		{
			return chunksCurrentlyLoading.Contains( chunkPos );
		}

		#endregion
		#region Chunk destroying

		// Destroys chunks and inform listeners
		private void DestroyChunk( Vector2 chunkPos, Chunk chunk )
		{
			// Fire event
			if ( OnChunkDestroyPending != null )
				OnChunkDestroyPending( chunk, chunkPos );

			Destroy( chunk.gameObject );

			OnChunkDestroyed(chunkPos);
		}

		#endregion
		#region Lightmap fixing

		/// <summary>
		/// Fixes the lightmap after loading a new scene.
		/// </summary>
		/// <param name="chunk">Chunk component stored in that scene.</param>
		/// <param name="oldLightmaps">Lightmaps present before loading that scene.</param>
		protected void FixLightmaps( Chunk chunk, LightmapData[] oldLightmaps )
		{
			// Sanity check, otherwise fixing lightmaps is impossible
			if ( chunk.Renderers.Count == 0 )
			{
				// Without cached renderers, the chunk's lightmap entries stay appended and
				// renderer indices are not remapped.
				Debug.LogWarning( "Chunk renderers are not cached. Aborting lightmap fix." );
				return;
			}

			LightmapData[] newLightmaps = LightmapSettings.lightmaps;

			// Find out which index of the lightmaps array to query...
			lightmapDiffBuffer.Clear();
			// Entries past the old length are the ones the chunk scene appended. With old length 3
			// and new length 5, these are indices 3 and 4.
			for ( int i = oldLightmaps.Length; i < newLightmaps.Length; i++ )
			{
				lightmapDiffBuffer[i] = newLightmaps[i];
			}
			
			// Get index translation
			lightmapIndexTranslationBuffer.Clear();

			List<LightmapData> oldLightmapList = new List<LightmapData>( oldLightmaps );
			foreach ( KeyValuePair<int, LightmapData> pair in lightmapDiffBuffer )
			{
				// Data
				int chunkLightmapIndex = pair.Key;
				LightmapData lightmapData = pair.Value;

				// Has lightmap?
				int translatedIndex = oldLightmapList.FindIndex (
					lmd => { return lmd.lightmapNear == lightmapData.lightmapNear && lmd.lightmapFar == lightmapData.lightmapFar; } );

				// Reuses an existing entry with the same near and far textures, compared by
				// reference. With old [A, B, C] and appended [B, D], index 3 maps to 1 and index 4
				// to 3, leaving [A, B, C, D].
				if ( translatedIndex != -1 )
				{
					// Existing lightmap found
					lightmapIndexTranslationBuffer[chunkLightmapIndex] = translatedIndex;
				}
				else
				{
					// Exisiting lightmap not found -> new!
					oldLightmapList.Add( lightmapData );
					lightmapIndexTranslationBuffer[chunkLightmapIndex] = oldLightmapList.Count - 1;
				}
			}


			// Assign new lightmapping array
			LightmapSettings.lightmaps = oldLightmapList.ToArray( );

			foreach ( MeshRenderer renderer in chunk.Renderers )
			{
				int rendererLightmapIndex = renderer.lightmapIndex;
				// -1 means the renderer has no lightmap; it is left alone.
				if ( rendererLightmapIndex != -1 )
					renderer.lightmapIndex = lightmapIndexTranslationBuffer[renderer.lightmapIndex];
			}
		}

		#endregion

		#region Sleeping chunks

		// Puts a chunk to sleep (pending for unload)
		private void EnqueueSleepingChunk( Vector2 chunkPos )
		{
			if ( sleepingChunks.ContainsKey( chunkPos ) )
			{
				Debug.LogWarning( "Trying to put chunk at " + chunkPos + " to sleep but it's already sleeping!" );
				return;
			}

			if ( !activeChunks.ContainsKey( chunkPos ) )
			{
				Debug.Log( "Trying to put chunk at " + chunkPos + " to sleep but it's not registered as an active chunk. Ignoring sleep." );
				return;
			}

			// Make chunk sleep
			Chunk chunk = activeChunks[chunkPos];
			// Sleeping chunks stay loaded but hidden. UpdateSleepingChunks destroys them once they
			// are far enough away.
			chunk.SetVisible( false );

			// Push to sleeping
			sleepingChunks[chunkPos] = chunk;
		}

		// Re-awakes a sleeping chunk
		private void AwakeSleepingChunk( Vector2 chunkPos )
		{
			if ( !sleepingChunks.ContainsKey( chunkPos ) )
			{
				Debug.LogWarning( "Trying to awake a sleeping chunk at " + chunkPos + " but no chunk was found." );
				return;
			}

			// Assign chunk back
			Chunk chunk = sleepingChunks[chunkPos];
			sleepingChunks.Remove( chunkPos );
			activeChunks[chunkPos] = chunk;

			// Reenable chunk
			chunk.SetVisible( true );
		}

		#endregion

		#region Chunk interaction

		/// <summary>
		/// Gets the chunk at the specified raster position.
		/// </summary>
		/// <returns>The chunk.</returns>
		/// <param name="rasterPos">Raster position.</param>
		public Chunk GetChunk( Vector2 rasterPos )
		{
			if ( activeChunks.ContainsKey( rasterPos ) )
				return activeChunks[rasterPos];
			return null;
		}

		/// <summary>
		/// Gets a value indicating the specified position on raster has a chunk loaded.
		/// </summary>
		/// <returns><c>true</c> if this instance has chunk the specified rasterPos; otherwise, <c>false</c>.</returns>
		/// <param name="rasterPos">Raster position.</param>
		public bool HasChunk( Vector2 rasterPos )
		{
			return activeChunks.ContainsKey( rasterPos );
		}

		#endregion

		#region Game Object Registry

		private void OnTargetChanged( )
		{
			Chunk chunk = GetChunk( TargetPosOnRaster );
			if ( chunk != null )
			{
				chunk.SetPropPhysicsEnabled( true );
			}
		}

		public void AddGameObject( GameObject go )
		{
			// Check if not already there...
			if ( gameObjectRegistry.ContainsKey( go ) ) return;

			Vector2 raster = Level.GetRasterPosition( go.transform.position );

			// Disable object as to make it vanish from the current chunk, unless its chunk is loaded already
			go.SetActive( HasChunk( raster ) || sleepingChunks.ContainsKey( raster ) );

			if ( gameObjectsPerChunks.ContainsKey( raster ) )
			{
				List<GameObject> gos = gameObjectsPerChunks[raster];
				gos.Add( go );
			}
			else
			{
				List<GameObject> gos = new List<GameObject>();
				gos.Add( go );
				gameObjectsPerChunks[raster] = gos;
			}

			gameObjectRegistry[go] = raster;
		}

		public void RemoveGameObject( GameObject go )
		{
			// Removing an object does not change its active state.
			if ( !gameObjectRegistry.ContainsKey( go ) ) return;

			Vector2 raster = gameObjectRegistry[go];
			if ( !gameObjectsPerChunks.ContainsKey( raster ) ) return;

			List<GameObject> gos = gameObjectsPerChunks[raster];
			gos.Remove( go );
			
			gameObjectRegistry.Remove( go );
		}

		#endregion

		#region Misc

		// Pre-calculates some of the camera properties
		private void OnCameraPropertiesChanged( Camera camera )
		{
			float clip = camera.farClipPlane;
			float fov = camera.fieldOfView;

			// Slant distance to the edge of the far plane at the vertical FOV. Far clip 100 with
			// FOV 60 gives 100 / cos 30° ≈ 115.5.
			circularCameraRange = clip / Mathf.Cos( Mathf.Deg2Rad * ( fov / 2 ) );
		}

		private void OnDrawGizmos( )
		{
			if ( DrawTestSpheres )
			{
				Camera cam = Camera.main;
				if ( cam != null )
				{
					Color col = Color.red;
					col.a = .4f;
					Gizmos.color = col;
					Gizmos.DrawSphere( cam.transform.position, 2f );

					col = Color.green;
					col.a = .1f;
					Gizmos.color = col;
					Gizmos.DrawSphere( cam.transform.position, circularCameraRange );
				}
			}

			// Sleeping chunks
			if ( DrawSleepingChunks )
			{
				foreach ( KeyValuePair<Vector2, Chunk> pair in sleepingChunks )
				{
					Vector2 chunkPos = pair.Key;
					DrawChunkGizmo( chunkPos );
				}
			}
		}

		private void ShowDebugMessages( )
		{
			StringBuilder sb = new StringBuilder();

			// Visible
			sb = new StringBuilder();
			foreach ( Vector2 pos in visibilityMap )
			{
				sb.AppendLine( pos.ToString() );
			}

			// Pending
			sb = new StringBuilder();
			foreach ( Vector2 pos in pendingChunkSpawns )
			{
				sb.AppendLine( pos.ToString() );
			}
		}

		public void DrawChunkGizmo( Vector2 pos )
		{
			DrawChunkGizmo( pos, new Color( 0, 255, 0, .2f ) );
		}

		public void DrawChunkGizmo( Vector2 pos, Color color )
		{
			Gizmos.color = color;
			Vector3 gizmoPos = Level.GetWorldPosition( pos );
			Gizmos.DrawCube( gizmoPos, new Vector3( Level.ChunkSize.x, Level.ChunkSize.x, Level.ChunkSize.z ) );
		}

		#endregion
	}
}
