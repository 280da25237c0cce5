using UnityEngine;

[System.Serializable]
public class ViralBreakingForceNetwork : MonoBehaviour 
{
	/// <summary>
	/// Truncated to int when sent; 50.7 is sent as 50.
	/// </summary>
	public float force = 50;									//Force to apply to the collider while working
	private NetworkGameManager gameManager;						//Reference to the gamemanager

	public virtual void Start()
	{
		//Get reference to the game manager
		gameManager = (NetworkGameManager)FindObjectOfType(typeof(NetworkGameManager));
	}
	
	//If colliding with other then break their bond
	public virtual void OnCollisionEnter(Collision obj)
	{
		if (obj.collider.transform.tag == "Follower")
		{
			// Only the server files the request, so a collision seen on several machines gives one
			// damage request.
			if (Network.isServer)
			{
				// Get their information
				ViralFollowerNetwork vf = (ViralFollowerNetwork)obj.gameObject.GetComponent(typeof(ViralFollowerNetwork));
				// Request for their follower to be damaged
				gameManager.RequestingDamageBond(vf.followerID, vf.currentNetworkPlayer, (int)force);					
			}
		}
	}
}
