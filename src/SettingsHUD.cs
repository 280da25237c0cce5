/*
 * Draws a vertical debug panel on every GUI pass that reads and writes settings on the assigned
 * ViralLeader directly: a follower count, toggle buttons with their current value shown beside
 * them, and scrollbars for movement and bond tuning. Nothing is cached, so the leader field must
 * be assigned before the first OnGUI call.
 */
using UnityEngine;

[System.Serializable]
public class SettingsHUD: MonoBehaviour 
{
	public ViralLeader leader;
	
	void OnGUI ()
	{
		// Place all HUD elements that you want to appear in your game here
		// This section should be removed before you build your game.	
		GUILayout.BeginVertical();
		GUILayout.Space(5);
        // With 3 followers and a cap of 50 this reads "Following : 3/50".
        GUILayout.Box("Following : " + leader.followers.Count + "/" + leader.maxFollowers, GUILayout.Width(115));
        GUILayout.Space(5);
		
        GUILayout.BeginHorizontal();
		// Each press swaps constant and delayed; any other bondType value is left unchanged.
		if (GUILayout.Button("Bond Type :", GUILayout.Width(115)))
		{
			if (leader.Type == bondType.constant)
				leader.Type = bondType.delayed;
			else if (leader.Type == bondType.delayed)
				leader.Type = bondType.constant;
		}
        GUILayout.Label(string.Empty + leader.Type);
        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        
        if (GUILayout.Button("Clear Followers", GUILayout.Width(115)))
        {
			// followersCanBreak is true only while RemoveAll runs and is then set false whatever
			// it was before, so the Followers Break toggle reads False after any clear.
			leader.followersCanBreak = true;
        	if (leader.followers.Count > 0)
				leader.RemoveAll();
			leader.followersCanBreak = false;
		}
		
        GUILayout.Space(5);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Followers Break :", GUILayout.Width(115)))
        {
        	if (leader.followersCanBreak)
				leader.followersCanBreak = false;
			else
				leader.followersCanBreak = true;
		}
        GUILayout.Label(string.Empty + leader.followersCanBreak);
        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        
		GUILayout.BeginHorizontal();
        if (GUILayout.Button("User Can Break :", GUILayout.Width(115)))
        {
        	if (leader.canBreakFollowers)
				leader.canBreakFollowers = false;
			else
				leader.canBreakFollowers = true;
		}
        GUILayout.Label(string.Empty + leader.canBreakFollowers);
        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        
		GUILayout.BeginHorizontal();
        if (GUILayout.Button("Followers Bond :", GUILayout.Width(115)))
        {
        	if (leader.followersCanBond)
				leader.followersCanBond = false;
			else
				leader.followersCanBond = true;
		}
        GUILayout.Label(string.Empty + leader.followersCanBond);
        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        
		GUILayout.BeginHorizontal();
        if (GUILayout.Button("Mass Breaking :", GUILayout.Width(115)))
        {
        	if (leader.followersBreakWithParent)
				leader.followersBreakWithParent = false;
			else
				leader.followersBreakWithParent = true;
		}
        GUILayout.Label(string.Empty + leader.followersBreakWithParent);
        GUILayout.EndHorizontal();
        GUILayout.Space(5);
        
		GUILayout.Label("Move Speed : " + leader.moveSpeed);
        // The scrollbar has a thumb size of 0 and spans 0 to 10; CeilToInt then rounds the value
        // up, so 3.2 becomes 4 and only whole speeds are stored.
        leader.moveSpeed = GUILayout.HorizontalScrollbar(leader.moveSpeed, 0, 0, 10, GUILayout.Width(115));
        leader.moveSpeed = Mathf.CeilToInt(leader.moveSpeed);
        GUILayout.Space(5);
        
		GUILayout.Label("Turn Speed : " + leader.turnSpeed);
        leader.turnSpeed = GUILayout.HorizontalScrollbar(leader.turnSpeed, 0, 0, 5, GUILayout.Width(115));
        leader.turnSpeed = Mathf.CeilToInt(leader.turnSpeed);
        GUILayout.Space(5);
		
		GUILayout.Label("Bond Distace : " + leader.bondDistance);
        // Bond distance stays a float between 1.5 and 5, unlike the other three sliders, which are
        // rounded up.
        leader.bondDistance = GUILayout.HorizontalScrollbar(leader.bondDistance, 0, 1.5f, 5, GUILayout.Width(115));
        GUILayout.Space(5);
        
        GUILayout.Label("Bond Damping : " + leader.bondDamping);
        leader.bondDamping = GUILayout.HorizontalScrollbar(leader.bondDamping, 0, 1f, 5, GUILayout.Width(115));
        // Damping is rounded up as well, so 1.4 becomes 2 and values between whole numbers are not
        // kept.
        leader.bondDamping = Mathf.CeilToInt(leader.bondDamping);
        
		GUILayout.EndVertical();
	}
}
