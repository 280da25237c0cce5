/*
 * Draws one unlabeled, skinned button whose rect starts left of the screen edge; clicking it loads
 * the scene named "Demo Scene".
 */
using System;
using UnityEngine;
[System.Serializable]
public class MainMenu : MonoBehaviour
{
  public Texture btnTexture;
	public GUISkin skiss;
	public AudioClip impact;
	public bool secd = false;

	public virtual void OnGUI()
	{
		GUI.skin = skiss;

	  if(GUI.Button(new Rect(Screen.width * -0.1f, Screen.height * 0, Screen.width * 0.6f, Screen.height * 0.25f),string.Empty))
    {
      Application.LoadLevel("Demo Scene");
    }
	}
}
