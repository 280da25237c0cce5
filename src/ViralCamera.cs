/*
 * Moves the camera around a target each LateUpdate in one of three modes, and the C key cycles
 * Fixed, Orbit and Chase while resetting height and distance. Start caches the transform used by
 * LateUpdate and saves the starting angles as the orbit rotation.
 */
using System;
using UnityEngine;
[System.Serializable]
public enum FollowMeCamera
{
	Fixed,
	Orbit,
	Chase
}

[System.Serializable]
public class ViralCamera : MonoBehaviour
{
	public FollowMeCamera cameraType = FollowMeCamera.Fixed;
	public Transform target;
	public float maxRotationX = 30f;
	public float maxRotationY = 30f;
	public float sensativity = 100f;
	public float cameraSpeed = 5f;
	public float maxCameraSlide = 20f;
	public float height = 5f;
	public float distance = 15f;
  private Transform myTransform;
  private Vector2 dDir;
  private Vector3 originalRot;
  private Vector3 currentRot;
  /// <summary>
  /// Sideways offset for Fixed mode, kept between frames so it stays put while the mouse is still.
  /// </summary>
  private float slide;

	public virtual void Start()
	{
    //Store the original rotation then initialize the camera.
    originalRot = transform.eulerAngles;
    myTransform = transform;
    Reset();
	}

	public virtual void Reset()
	{
		currentRot = originalRot;
	}

	public virtual void Update()
	{
		//Change the camera type when 'c' is pressed.
		if(Input.GetKeyDown(KeyCode.C))
		{
			switch(cameraType)
			{
				// The height and distance set in each case belong to the mode being switched to,
				// so Fixed becomes Orbit at height 5 and distance 15.
				case FollowMeCamera.Fixed: cameraType = FollowMeCamera.Orbit; height = 5; distance = 15; break;
        case FollowMeCamera.Orbit: cameraType = FollowMeCamera.Chase; height = 10; distance = 15; break;
        case FollowMeCamera.Chase: cameraType = FollowMeCamera.Fixed; height = 10; distance = 10; break;
			}
		}
	}
	public virtual void LateUpdate()
	{
		if(target == null) return;
    Vector3 desiredPos = Vector3.zero;
    Quaternion desiredRot = new Quaternion ();
    dDir.x = Input.GetAxis("Mouse X");
    dDir.y = Input.GetAxis("Mouse Y");
    //Fixed Camera from diablo, dragon age, etc.
    if(cameraType == FollowMeCamera.Fixed)
    {
      // Moving the mouse right eases slide toward -maxCameraSlide and moving it left eases it
      // toward +maxCameraSlide, by a deltaTime fraction per frame.
      if(dDir.x > 0)
        slide = Mathf.Lerp(slide, -maxCameraSlide, Time.deltaTime);
      else if(dDir.x < 0)
        slide = Mathf.Lerp(slide, maxCameraSlide, Time.deltaTime);
      desiredPos = target.position + new Vector3(slide, height, -distance);
      myTransform.position = Vector3.Slerp(myTransform.position, desiredPos, Time.deltaTime * cameraSpeed);
      myTransform.LookAt(target.position);
    }
		//Orbit Camera from Skyrim, GoW, etc.
		else if(cameraType == FollowMeCamera.Orbit)
		{
			currentRot.y += dDir.y * Time.deltaTime * sensativity;
			currentRot.x += -dDir.x * Time.deltaTime * sensativity;
			// currentRot.y is passed as pitch and currentRot.x as yaw, and with the defaults pitch
			// stays within -15 to 30.
			currentRot.y = ClampAngle(currentRot.y, -maxRotationY * 0.5f, maxRotationY);
			desiredRot = Quaternion.Euler(currentRot.y, currentRot.x, 0);
			desiredPos = desiredRot * new Vector3(0, height, -distance) + target.position;
			myTransform.rotation = desiredRot;
			myTransform.position = desiredPos;
		}
    //Our amazing basic chase camera with lerp!
    else if(cameraType == FollowMeCamera.Chase)
    {
      // TransformPoint puts the desired spot behind and above the target in its local space, so
      // the camera follows the target's facing.
      desiredPos = target.TransformPoint(0,height,-distance);
      myTransform.position = Vector3.Lerp(myTransform.position, desiredPos, Time.deltaTime * 2.5f);
      desiredRot = Quaternion.LookRotation(target.position-myTransform.position, target.up);
      myTransform.rotation = Quaternion.Slerp (myTransform.rotation, desiredRot, Time.deltaTime * 2.5f);
    }
	}

  //Make sure our camera doesn't fly behind us!
	public virtual float ClampAngle(float angle, float min, float max)
  {
    // Only one 360 wrap is applied, so with min -15 and max 30 an angle of 400 becomes 40 and then
    // clamps to 30.
    if (angle < -360)
      angle += 360;
    if (angle > 360)
      angle -= 360;
    return Mathf.Clamp (angle, min, max);
  }
}
