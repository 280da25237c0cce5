using UnityEngine;

// Follower script for one player, the local twin of ViralFollowerNetwork: assign to a game object
// with a rigidbody and a collider attached
// The leader stores the chain and moves its followers, the follower only knows who holds it
[System.Serializable]
public class ViralFollower : MonoBehaviour
{
	[System.NonSerialized]
	public ViralLeader leader;						// Leader holding this follower, null while free

	// Start
	public virtual void Start()
	{
		// Tag this follower
		transform.tag = "Follower";

		//Always have a rigidbody
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}

	// Break off the leader when it lets its followers break, pushed off with the force
	public virtual void BreakBond(float force)
	{
		if (leader && leader.followersCanBreak)
			leader.Break(this, force);
	}
}
