/*
 * Checks the touch buttons, chase camera, second car and speedometer needle of the example scene.
 * It runs frames through Scene.Play and reads back transforms, wheel colliders and the needle
 * angle. Each test resets the shared static engine before building its scene.
 */
using System;
using UnityEngine;
using Xunit;

// The Dirt_Rally scripts' jobs, through the example's scene and the stand-in's frames.
public class DirtRallyTests
{
	readonly Scene scene;

	public DirtRallyTests()
	{
		Engine.Reset();
		scene = Scene.Build();
	}

	[Fact]
	public void TouchButtonsReachTheCarOnceStartHasFoundIt()
	{
		scene.Play("1 gas brake ebrake tilt=0");
		// One step is not enough for the buttons to reach the car; two more are.
		Assert.False(scene.car.EBrake);
		scene.Play("2 gas brake ebrake tilt=0");
		Assert.True(scene.car.Gas && scene.car.Brake && scene.car.EBrake);
	}

	[Fact]
	public void ChaseCameraEndsBehindAndAboveTheTargetLookingAtItAndSwingsRoundWithDamping()
	{
		var cam = scene.cam.transform;
		scene.Play("200");
		Assert.Equal(0, cam.position.x, 0.01f);
		Assert.Equal(1 + 1.4f, cam.position.y, 0.01f);
		Assert.Equal(-6.4f, cam.position.z, 0.01f);
		// The camera ends 1.4 higher and 6.4 back, so its pitch toward the target is atan(1.4 /
		// 6.4) ≈ 12.3 degrees.
		Assert.Equal(MathF.Atan2(1.4f, 6.4f) * 180 / MathF.PI, cam.eulerAngles.x, 0.1f);

		GameObject.FindGameObjectWithTag("CAM").transform.rotation = Quaternion.Euler(0, 90, 0);
		scene.Play("2");
		// After two steps the yaw has only started toward 90, which shows the damping; after 200
		// more it arrives, and the camera sits 6.4 behind on the x axis.
		Assert.InRange(cam.eulerAngles.y, 1, 10);
		scene.Play("200");
		Assert.Equal(90, cam.eulerAngles.y, 0.1f);
		Assert.Equal(-6.4f, cam.position.x, 0.01f);
	}

	[Fact]
	public void SecondCarDrivesByTheAxesUpToTopSpeedSteersLessAtSpeedAndBrakes()
	{
		var other = scene.other;
		scene.Play("1 UpArrow rpm=100");
		Assert.Equal(50, other.RL.motorTorque);
		Assert.Equal(-0.3f, other.GetComponent<Rigidbody>().centerOfMass.y);
		scene.Play("1 UpArrow rpm=2100");
		Assert.Equal(0, other.RR.motorTorque);

		scene.Play("1 RightArrow");
		Assert.Equal(10, other.FL.steerAngle);
		scene.Play("1 RightArrow speed=25");
		Assert.Equal(5.5f, other.FR.steerAngle, 0.01f);

		scene.Play("1 DownArrow");
		Assert.Equal(900, other.FL.brakeTorque);
		Assert.Equal(900, other.RR.brakeTorque);
		scene.Play("1");
		Assert.Equal(0, other.RL.brakeTorque);
		scene.Play("1 Space UpArrow rpm=100");
		Assert.Equal(100, other.FR.brakeTorque);
		Assert.Equal(0, other.RL.motorTorque);
		Assert.Equal(other.RRTrans.position, other.RR.transform.position);
	}

	[Fact]
	public void SpeedoNeedleTurnsFromStopAngleToTopSpeedAngleWithTheCarsSpeed()
	{
		scene.Play("1");
		Assert.Equal(-120, scene.Needle(), 0.1f);
		scene.Play("2 speed=20");
		// 240 * 70 is the integer 16800, and dividing by 240f gives 70, so the expected angle is
		// -50.
		Assert.Equal(-120 + 240 * 70 / 240f, scene.Needle(), 0.1f);
		scene.Play("2 speed=100");
		Assert.Equal(120, scene.Needle(), 0.1f);
	}
}
