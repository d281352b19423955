/*
 * Steers an AI character along a Path from the PathManager, on the owning client only. Each AI
 * tick it turns toward the current path point while the angle exceeds thresholdAngle, and walks
 * forward while farther than thresholdDistance. Otherwise it advances to the next point. Past the
 * last point it shakes the end bush and either loops or network-destroys itself. Setup happens on
 * Photon instantiation, or lazily when no path is set.
 */
using EllaTo.EasterSquad;
using DorneTix.ExtensionMethods;
using DorneTix.PathFinding;
using UnityEngine;

namespace DorneTix.Networking
{
	public class NetworkCharacterControllerAIPath : NetworkCharacterControllerBase 
	{
		public enum PathEndBehaviour
		{
			ReturnToStart,
			DeSpawn			
		}

		protected PathManager pathManager;
		protected Path path;
		protected int pathPointIndex;

		protected GameManager gameManager;

		public PathEndBehaviour pathEndBehaviour;

		public float thresholdAngle = 2;
		public float thresholdDistance = 1;

		public bool snapToPathStart = true;

		public override void Start () 
		{
			base.Start();			
		}

		public override void Update () 
		{
			base.Update();			
		}	

		protected override void HandleAI()
		{
			base.HandleAI();

			UpdatePath();			
		}

		protected override void OnCollisionEnter (Collision collision)
		{
			base.OnCollisionEnter(collision);
		}

		protected override void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			base.OnPhotonInstantiate(info);

			InitialisePath();
		}

		public virtual void InitialisePath()
		{
			if(!photonView.isMine)
			{
				return;
			}

			if(snapToPathStart)
			{
				// Snapping puts the character on point 0, so its first target is point 1.
				path = pathManager.GetNearestPath();

				transform.position = path.pathPoints[0].position;
				
				pathPointIndex = 1;
			}
			else
			{
				path = pathManager.GetNearestPath(transform.position);
				pathPointIndex = 0;
			}

			// With one point, index 1 would be out of range, so it falls back to 0.
			if(path.pathPoints.Count == 1)
			{
				Debug.LogError("Path [" + path.gameObject.name + "] has only one point!");
				pathPointIndex = 0;
			}

			path.ShakeStartBush();
		}

		protected override void CacheComponents()
		{
			base.CacheComponents();

			if(pathManager == null)
			{
				pathManager = Object.FindObjectOfType<PathManager>();
			}

			if(gameManager == null)
			{
				gameManager = Object.FindObjectOfType<GameManager>();
			}
		}

		protected virtual void UpdatePath()
		{
			if(!photonView.isMine)
			{
				return;
			}

			if(path == null)
			{
				InitialisePath();
				return;
			}

			// This gives about a 0.5% chance per tick of a jump.
			if(Random.Range(0.0f, 1.0f) > 0.995f)
			{
				StartCoroutine(Jump());
			}

			Vector3 relativePos = transform.RelativePosition(path.pathPoints[pathPointIndex]);
			float angle = transform.AngleTo(path.pathPoints[pathPointIndex]);
			if(angle > thresholdAngle)
			{
				// The sign of the relative x picks the turn direction; exactly zero turns with +1.
				if(relativePos.x < 0)
				{
					Rotate(-1);
				}
				else
				{
					Rotate(1);
				}
			}

			// Turning and moving happen in the same tick, so the character walks while it turns.
			if(Vector3.Distance(transform.position, path.pathPoints[pathPointIndex].position) > thresholdDistance)
			{
				Move(1);
			}
			else
			{
				pathPointIndex ++;
				if(pathPointIndex >= path.pathPoints.Count)
				{	
					path.ShakeEndBush();
					switch(pathEndBehaviour)
					{
						case PathEndBehaviour.ReturnToStart:
							// Targets point 0 again, so the character walks back from the last
							// point rather than being placed there.
							pathPointIndex = 0;
							break;
						case PathEndBehaviour.DeSpawn:
							PhotonNetwork.Destroy(gameObject);
							break;
					}
				}
			}
		}
	}
}
