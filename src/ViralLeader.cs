using UnityEngine;
using System.Collections.Generic;

// Leader script for one player, the local twin of ViralLeaderNetwork: assign to a game object
// with a rigidbody and a collider attached
// As in the networked game, ALL data is stored in the LEADER, followers are just objects
// that the leader moves around
[System.Serializable]
public class ViralLeader : MonoBehaviour
{
	// Type
	public bondType Type = bondType.delayed;

	// Following vars
	public int maxFollowers = 50;					// Max Followers
	public List<ViralFollower> followers = new List<ViralFollower>();	// The chain, first link first

	// Rules
	public bool followersCanBreak = true;			// Can a force break followers off
	public bool canBreakFollowers = true;			// Does touching an own follower break it
	public bool followersCanBond = true;			// Do free followers bond on touch
	public bool followersBreakWithParent = false;	// Do the links behind a broken follower break too

	// Movement
	public float moveSpeed = 10;					// Movement Speed
	public float turnSpeed = 2.5f;					// Turn Speed
	public float bondDistance = 2;					// Bond distance
	public float bondDamping = 3;					// Damping for moving towards the link before

	private Transform myTransform;					// Leaders transform

	// Cache transform
	public virtual void Start()
	{
		myTransform = transform;
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}

	// Keyboard controller, as the networked leader's
	public virtual void Controller()
	{
		myTransform.Translate(new Vector3(0, 0, Input.GetAxis("Vertical")) * Time.deltaTime * moveSpeed);
		myTransform.Rotate(Vector3.up * Time.deltaTime * Input.GetAxis("Horizontal") * 100 * turnSpeed);
	}

	// Move, then place each link bondDistance behind the one before it, facing it
	public virtual void Update()
	{
		Controller();

		// First link is always the leader's transform
		Transform anchor = myTransform;
		bool constant = Type == bondType.constant;
		foreach (ViralFollower link in followers)
		{
			Transform follower = link.transform;
			Vector3 wantedPosition = anchor.TransformPoint(0, 0, -bondDistance);
			follower.position = constant ? wantedPosition : Vector3.Lerp(follower.position, wantedPosition, Time.deltaTime * bondDamping);
			Quaternion wantedRotation = Quaternion.LookRotation(anchor.position - follower.position, anchor.up);
			follower.rotation = constant ? wantedRotation : Quaternion.Slerp(follower.rotation, wantedRotation, Time.deltaTime * bondDamping);
			anchor = follower;
		}
	}

	// Bond a free follower on touch, or break an own one
	public virtual void OnCollisionEnter(Collision obj)
	{
		if (obj.collider.transform.tag == "Follower")
		{
			ViralFollower vf = (ViralFollower)obj.gameObject.GetComponent(typeof(ViralFollower));
			if (followers.Contains(vf))
			{
				if (canBreakFollowers)
					Break(vf, 0);
			}
			else if (!vf.leader && followersCanBond && followers.Count < maxFollowers)
			{
				vf.leader = this;
				followers.Add(vf);
			}
		}
	}

	// Free a follower, and with followersBreakWithParent every link behind it, pushing each off
	public virtual void Break(ViralFollower follower, float force)
	{
		int first = followers.IndexOf(follower);
		int count = followersBreakWithParent ? followers.Count - first : 1;
		foreach (ViralFollower link in followers.GetRange(first, count))
		{
			link.leader = null;
			link.rigidbody.AddForce(-link.transform.forward * force, ForceMode.Impulse);
		}
		followers.RemoveRange(first, count);
	}

	// Break every follower
	public virtual void RemoveAll()
	{
		foreach (ViralFollower link in followers.ToArray())
			link.BreakBond(0);
	}
}
