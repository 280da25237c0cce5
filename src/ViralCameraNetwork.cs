using UnityEngine;

// Follow-Me camera Network Script used through out the example scenes
[System.Serializable]
public class ViralCameraNetwork : MonoBehaviour
{
	public FollowMeCamera cameraType = FollowMeCamera.Orbit;	// Camera type
	[System.NonSerialized]
	public static Transform target;							// The target to follow
	public float maxRotationX = 30;							// Max rotation X
	public float maxRotationY = 30;							// Max rotation Y

	public float sensativity = 100;							// Camera mouse sensativity
	public float cameraSpeed = 5;							// Camera speed to look
	public float maxCameraSlide = 20;						// Max camera slide speed

	public float height = 5;								// Camera height offset
	public float distance = 15;								// Camera distance offset
	
	private Transform myTransform;							// This transform
	private Vector2 dDir;									// mouse movement
	private Vector3 originalRot;							// Original rotation
	private Vector3 currentRot;								// Current rotation
	private float slide;									// Current slide
			
	// Save the original rotation and transform
	public virtual void  Start()
	{
		// Captured before Reset so Reset returns the camera to its starting orientation.
		originalRot = transform.eulerAngles;
		myTransform = transform;
		Reset();
	}

	// Reset Rotation
	public virtual void Reset()
	{
		currentRot = originalRot;
	}
	
	// Camera changer
	public virtual void  Update()
	{
		if (Input.GetKeyDown(KeyCode.C))
		{
			// C cycles Fixed, Orbit, Chase, then back to Fixed. Each switch overwrites height and
			// distance, so inspector values last only until the first press.
			switch (cameraType)
			{
				case FollowMeCamera.Fixed:
					cameraType = FollowMeCamera.Orbit;
					height = 5;
					distance = 15;
					break;
				case FollowMeCamera.Orbit:
					cameraType = FollowMeCamera.Chase;
					height = 10;
					distance = 15;
					break;
				case FollowMeCamera.Chase:
					cameraType = FollowMeCamera.Fixed;
					height = 10;
					distance = 10;
					break;
			}
		}
	}

	// Main Camera Controller
	public virtual void  LateUpdate()
	{
		// Target is static and set by the local leader when it initialises; until then the camera
		// does not move.
		if (target == null)
			return;

		//Vars
		Vector3 to = Vector3.zero;
		Quaternion rot = new Quaternion();
		
		// Get direction of movement
		dDir.x = Input.GetAxis("Mouse X");
		dDir.y = Input.GetAxis("Mouse Y");

		// Based on type, position accordingly
		if (cameraType == FollowMeCamera.Fixed) // Fixed
		{
			// Slide camera
			if (dDir.x > 0)
				slide = Mathf.Lerp(slide, -maxCameraSlide, Time.deltaTime);
			else if (dDir.x < 0)
				slide = Mathf.Lerp(slide, maxCameraSlide, Time.deltaTime);
			
			// Find target position
			to = target.position + new Vector3(slide, height, -distance);
			
			// Move towards that position, and look at target
			myTransform.position = Vector3.Slerp(myTransform.position, to, Time.deltaTime*cameraSpeed);
			myTransform.LookAt(target.position);
		}
		else if (cameraType == FollowMeCamera.Orbit) // Orbit (with mouse)
		{
			// Mouse X is inverted for yaw. With sensativity 100 at 60 fps, one unit of axis input
			// turns about 1.7 degrees per frame.
			currentRot.y = currentRot.y + (dDir.y)*Time.deltaTime*sensativity;
			currentRot.x = currentRot.x + (-dDir.x)*Time.deltaTime*sensativity;

			// Pitch range is asymmetric: with maxRotationY 30 it may go from -15 up to 30 degrees.
			currentRot.y = ClampAngle(currentRot.y, -maxRotationY*0.5f, maxRotationY);
	
			// Set camera rotation and position
			rot = Quaternion.Euler(currentRot.y, currentRot.x, 0);
			to = rot * new Vector3(0, height, -distance) + target.position;
			myTransform.rotation = rot;
			myTransform.position = to;

		}
		else if (cameraType == FollowMeCamera.Chase) // Chase behind
		{
			// Find Position
			to = target.TransformPoint(0, height, -distance);
			
			// Move towards that position, and look at target
			myTransform.position = Vector3.Lerp(myTransform.position, to, Time.deltaTime*cameraSpeed);
			
			// Using target.up lets the chase camera roll with the target.
			rot = Quaternion.LookRotation(target.position - myTransform.position, target.up);
			myTransform.rotation = Quaternion.Slerp(myTransform.rotation, rot, Time.deltaTime*cameraSpeed);
		}
	}
	
	// Angle Clamp Controller for vertical camera clamping 
	public virtual  float ClampAngle(float angle, float min, float max)
	{
		// Wraps by only one turn before clamping, so 400 becomes 40 and then is clamped.
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
