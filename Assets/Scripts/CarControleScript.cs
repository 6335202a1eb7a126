/*
 * Drives a four-wheel car from keyboard input. Controle derives speed from the rear-left wheel,
 * applies rear-wheel motor torque below topSpeed, brakes, and sets a front steering angle that
 * narrows as speed rises. FixedUpdate calls it first, then spins and steers the wheel meshes and
 * snaps each collider's "wheel" child to that collider's world pose.
 */
using System;
using UnityEngine;

[Serializable]
public partial class CarControleScript : MonoBehaviour
{
	public WheelCollider FL, FR, RL, RR;
	public Transform FLTrans, FRTrans, RLTrans, RRTrans;
	public float lowestSteerAtSpeed, lowSpeedSteerAngel, highSpeedSteerAngel, decellarationSpeed, maxTorque, topSpeed, maxReverseSpeed, maxBrakeTorque, currentSpeed;
	public bool braked;
	
	public CarControleScript ()
{
	lowestSteerAtSpeed=50;
	lowSpeedSteerAngel=10;
	highSpeedSteerAngel=1;
	decellarationSpeed=30;
	maxTorque=50;
	topSpeed=150;
	maxReverseSpeed=50;
	maxBrakeTorque=100;
	
}
	
	public virtual void Start ()
{
	// Lowers and shifts the centre of mass one axis at a time through a copy, because centerOfMass
	// returns a Vector3 value.
	Vector3 centerOfMass=this.GetComponent<Rigidbody>().centerOfMass;
	centerOfMass.y=-0.3f;
	this.GetComponent<Rigidbody>().centerOfMass=centerOfMass;
	centerOfMass=this.GetComponent<Rigidbody>().centerOfMass;
	centerOfMass.z=0.5f;
	this.GetComponent<Rigidbody>().centerOfMass=centerOfMass;
	
}
	
public virtual void FixedUpdate ()
{
	Controle();
	// rpm / 60 gives revolutions per second, and × 360 × deltaTime gives degrees for this step,
	// e.g. 120 rpm at 0.02 s is 14.4°.
	FLTrans.Rotate(FL.rpm / 60 * 360 * Time.deltaTime,0,0);
	FRTrans.Rotate(FR.rpm / 60 * 360 * Time.deltaTime,0,0);
	RLTrans.Rotate(RL.rpm / 60 * 360 * Time.deltaTime,0,0);
	RRTrans.Rotate(RR.rpm / 60 * 360 * Time.deltaTime,0,0);
	Vector3 FLAngles=FLTrans.localEulerAngles;
	FLAngles.y=FL.steerAngle - FLTrans.localEulerAngles.z;
	FLTrans.localEulerAngles=FLAngles;
	Vector3 FRAngles=FRTrans.localEulerAngles;
	FRAngles.y=FR.steerAngle - FRTrans.localEulerAngles.z;
	FRTrans.localEulerAngles=FRAngles;
	ApplyLocalPositionToVisuals(FL);
	ApplyLocalPositionToVisuals(FR);
	ApplyLocalPositionToVisuals(RL);
	ApplyLocalPositionToVisuals(RR);
	
}
	
public virtual void Controle ()
{
	// Only the rear-left wheel is sampled, e.g. radius 0.4 at 500 rpm gives 6 × 0.4 × 500 × 60 /
	// 1000 = 72.
	currentSpeed=6 * RL.radius * RL.rpm * 60 / 1000;
	currentSpeed=Mathf.Round(currentSpeed);
	if (currentSpeed < topSpeed)
	{
		RR.motorTorque=maxTorque * Input.GetAxis("Vertical");
		RL.motorTorque=maxTorque * Input.GetAxis("Vertical");
	}
	else
	{
		RR.motorTorque=0;
		RL.motorTorque=0;
	}
	// Lerp clamps this ratio to 0–1, so with the defaults 25 m/s gives 5.5° and 50 m/s or more
	// gives 1°.
	float stearing=this.GetComponent<Rigidbody>().velocity.magnitude / lowestSteerAtSpeed;
	float temporarySteerAngel=Mathf.Lerp(lowSpeedSteerAngel,highSpeedSteerAngel,stearing);
	temporarySteerAngel *= Input.GetAxis("Horizontal");
	// Down arrow puts 30 × decellarationSpeed on all four wheels (900 by default) and cuts drive.
	// HandBrake runs only on the other branch, after the brakes are cleared.
	if (Input.GetKey(KeyCode.DownArrow))
	{
		RR.brakeTorque=decellarationSpeed * 30;
		RL.brakeTorque=decellarationSpeed * 30;
		FR.brakeTorque=decellarationSpeed * 30;
		FL.brakeTorque=decellarationSpeed * 30;
		RR.motorTorque=0;
		RL.motorTorque=0;
	}
	else
	{
		FR.brakeTorque=0;
		FL.brakeTorque=0;
		RR.brakeTorque=0;
		RL.brakeTorque=0;
		HandBrake();
	}
	FL.steerAngle=temporarySteerAngel;
	FR.steerAngle=temporarySteerAngel;
	
}
	
public virtual void ApplyLocalPositionToVisuals (WheelCollider collider)
{
	// Needs a child named "wheel" under the collider's parent.
	Transform visualWheel=collider.transform.parent.transform.Find("wheel");
	Vector3 position;
	Quaternion quaternion;
	collider.GetWorldPose(out position,out quaternion);
	visualWheel.position=position;
	visualWheel.rotation=quaternion;
	
}
	
public virtual void HandBrake ()
{
	// Holding Jump brakes only the front wheels and cuts rear drive; releasing it clears the front
	// brake torque.
	if (Input.GetButton("Jump"))
	braked=true;
	else
	braked=false;
	if (braked)
	{
		FR.brakeTorque=maxBrakeTorque;
		FL.brakeTorque=maxBrakeTorque;
		RR.motorTorque=0;
		RL.motorTorque=0;
	}
	else
	{
		FR.brakeTorque=0;
		FL.brakeTorque=0;
	}
	
}
	
}
