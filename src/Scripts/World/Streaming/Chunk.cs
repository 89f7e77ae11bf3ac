using System.Collections.Generic;
using UnityEngine;

namespace RenviRel.World.Streaming
{
	/// <summary>
	/// The root of a chunk scene. Hands itself to the ChunkStreamingManager when its scene is loaded.
	/// Props are the chunk's rigidbodies, the environment its other colliders.
	/// </summary>
	public class Chunk : MonoBehaviour
	{
		public List<MeshRenderer> Renderers { get; private set; }

		private void Awake( )
		{
			Renderers = new List<MeshRenderer>( GetComponentsInChildren<MeshRenderer>( ) );

			ChunkStreamingManager streamingManager = ChunkStreamingManager.Instance;
			if ( streamingManager != null )
				streamingManager.RegisterNewChunkInstance( this );
		}

		public void SetPosition( Vector3 position )
		{
			transform.position = position;
		}

		public void SetRotation( Quaternion rotation )
		{
			transform.rotation = rotation;
		}

		public void SetVisible( bool visible )
		{
			foreach ( MeshRenderer renderer in Renderers )
			{
				renderer.enabled = visible;
			}
		}

		public void SetPropPhysicsEnabled( bool enabled )
		{
			foreach ( Rigidbody body in GetComponentsInChildren<Rigidbody>( ) )
			{
				body.isKinematic = !enabled;
			}
		}

		public void SetEnvironmentPhysicsEnabled( bool enabled )
		{
			foreach ( Collider collider in GetComponentsInChildren<Collider>( ) )
			{
				if ( collider.attachedRigidbody == null )
					collider.enabled = enabled;
			}
		}
	}
}
