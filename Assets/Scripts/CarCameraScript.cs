/*
 * Makes this camera chase the object tagged CAM. Each physics step it eases its yaw and height
 * toward the target, sits distance units behind it, and then looks at it.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public partial class CarCameraScript : MonoBehaviour
{
	public Transform car;
	public float distance, height, rotationDamping, heightDamping, zoomRacio;
	public Vector3 rotationVector;
	
	public CarCameraScript ()
{
	distance=6.4f;
	height=1.4f;
	rotationDamping=3f;
	heightDamping=2f;
	zoomRacio=0.5f;
	
}
	
	public virtual IEnumerator Start ()
{
	yield return new WaitForSeconds(0.01f);
	car=GameObject.FindGameObjectWithTag("CAM").transform;
	
	
}
	
public virtual void FixedUpdate ()
{
	float wantedRotationAngle=rotationVector.y;
	float wantedHeight=car.position.y + height;
	float currentRotationAngle=transform.eulerAngles.y;
	float currentHeight=transform.position.y;
	// Damping times deltaTime is the blend fraction, so with a 0.02 s step a rotationDamping of 3
	// covers 6% of the remaining angle.
	currentRotationAngle=Mathf.LerpAngle(currentRotationAngle,wantedRotationAngle,rotationDamping * Time.deltaTime);
	currentHeight=Mathf.Lerp(currentHeight,wantedHeight,heightDamping * Time.deltaTime);
	Quaternion currentRotation=Quaternion.Euler(0,currentRotationAngle,0);
	transform.position=car.position;
	// Offset backward along the smoothed yaw; the next lines then replace the height with the
	// smoothed value.
	transform.position-=currentRotation * Vector3.forward * distance;
	Vector3 temp=transform.position;
	temp.y=currentHeight;
	transform.position=temp;
	transform.LookAt(car);
	// The yaw target read next step is the car's current yaw, so the camera's rotation trails by
	// one step.
	rotationVector.y=car.eulerAngles.y;
	
	
}
	
}
