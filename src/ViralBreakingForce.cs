using UnityEngine;

// Breaks the bond of any follower this object collides with
[System.Serializable]
public class ViralBreakingForce : MonoBehaviour 
{
	public float Force = 50;									//Force to apply to the collider while working

	//If colliding with other then break their bond
	public virtual void OnCollisionEnter(Collision obj)
	{
		// Acts on the tag alone and breaks the bond locally, with no server check or team rules.
		if (obj.collider.transform.tag == "Follower")
		((ViralFollower)obj.gameObject.GetComponent(typeof(ViralFollower))).BreakBond(Force);				
	}
}
