// Stands in for UnityEngine's NavMesh, NavMeshAgent, NavMeshHit and NavMeshPathStatus (Unity 5 keeps them in UnityEngine): the whole plane is walkable and an agent walks straight to its destination.
namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public static class NavMesh
	{
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			// maxDistance and areaMask are ignored and the point comes back as its own sample;
			// Unity returns false when no NavMesh lies within maxDistance.
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}
	}

	public class NavMeshAgent : Behaviour, StandIn.ITicking
	{
		Vector3 m_destination;
		bool m_hasPath, m_stopped;

		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }

		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

		public float remainingDistance
		{
			get
			{
				if (!m_hasPath) return 0f;
				Vector3 d = m_destination - transform.position;
				d.y = 0f;
				return d.magnitude;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			m_destination = target;
			m_hasPath = true;
			StandIn.Ticker.Add(this);
			return true;
		}

		public void Stop() { m_stopped = true; }

		public void Resume() { m_stopped = false; }

		void StandIn.ITicking.Tick()
		{
			if (!m_hasPath || m_stopped) return;
			Vector3 position = transform.position, to = m_destination - position;
			to.y = 0f;
			float distance = to.magnitude, step = speed * Time.deltaTime;
			if (distance <= step) { transform.position = new Vector3(m_destination.x, position.y, m_destination.z); m_hasPath = false; return; }
			Vector3 direction = to / distance;
			transform.position = position + direction * step;
			transform.rotation = Quaternion.LookRotation(direction);
		}
	}
}
