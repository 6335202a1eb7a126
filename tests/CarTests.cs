/*
 * Drives the car through the example scene and checks its gearbox, torque split, limiter, brakes,
 * reverse, handbrake, steering, input by platform, drift scoring and wheel effects. Each test
 * starts from a reset engine and a freshly built scene. It then feeds Scene.Play strings made of a
 * leading count, held keys and name=value settings, and reads back Car fields, wheel collider
 * values, and audio and effect components.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Car's jobs, through the example's scene and the stand-in's frames. Without tilt= the platform is the PC (WindowsEditor).
public class CarTests
{
	readonly Scene scene;
	readonly Car car;

	public CarTests()
	{
		// xUnit builds a new instance per test, so the reset here clears the previous test's
		// objects, keys, saved colours and clock before the scene is built.
		Engine.Reset();
		scene = Scene.Build();
		car = scene.car;
	}

	[Fact]
	public void StartUpBuildsGearsFindsWheelsLowersCentreAndPaintsFromSavedColours()
	{
		PlayerPrefs.SetFloat("body_color_r", 1);
		PlayerPrefs.SetFloat("body_color_b", 0.5f);
		PlayerPrefs.SetFloat("wheels_color_g", 0.25f);
		// Console output is captured only for this step and then put back, so the printed body
		// colour can be checked.
		var (console, output) = (Console.Out, new StringWriter());
		Console.SetOut(output);
		scene.Play("1");
		Console.SetOut(console);

		// Example: 400 * 0.11 * (1 + 4 / 0.7) = 44 * 6.714 ≈ 295.4, truncated to 295; gear 5 gives
		// 48 * 8.143 ≈ 390.9, so 390.
		Assert.Equal((int)(400 * 0.11f * (1 + 4 / 0.7f)), car.Gears[4]);
		Assert.Equal((int)(400 * 0.12f * (1 + 5 / 0.7f)), car.Gears[5]);
		Assert.Same(scene.wheels[3], car.RR);
		Assert.Equal(-0.3f, car.GetComponent<Rigidbody>().centerOfMass.y);
		Assert.Equal(new Color(1, 0, 0.5f), car.BodyMaterial.color);
		Assert.Equal(new Color(0, 0.25f, 0), car.wheels_colorMaterial.color);
		Assert.Contains("1 0 0.5", output.ToString());
	}

	[Fact]
	public void ManualShiftHoldsTheClutchForHalfTheShiftTimeAndNotWhileShiftingOrInReverse()
	{
		scene.Play("1 speed=11");
		scene.Play("1 LeftShift speed=11");
		scene.Play("1 speed=11");
		scene.Play("1 LeftShift speed=11");
		scene.Play("5 speed=11");
		Assert.True(car.Clutch);
		Assert.Equal(0, car.G);
		scene.Play("1 speed=11");
		Assert.False(car.Clutch);
		Assert.Equal(1, car.G);
		scene.Play("2 speed=11");
		Assert.Equal(1, car.G);

		// Twenty steps of brake with no speed setting reach reverse, and a shift press there
		// leaves Clutch false.
		scene.Play("20 S");
		scene.Play("1 S LeftShift");
		Assert.True(car.R);
		Assert.False(car.Clutch);
	}

	[Fact]
	public void GearboxShiftsUpNearTheTopOfTheGearAndDownAtAThird()
	{
		scene.Play("12 speed=13");
		Assert.Equal(1, car.G);
		scene.Play("12 speed=3");
		Assert.Equal(0, car.G);
	}

	[Fact]
	public void DriveSplitsTorqueByDriveWheelsFRAndTheLimiterCutsItAtTheTopOfTheGear()
	{
		car.DriveWheelsFR = 0.25f;
		var engine = car.GetComponent<AudioSource>();
		scene.Play("30 UpArrow rpm=200 speed=3");
		float lowPitch = engine.pitch;
		scene.Play("30 UpArrow rpm=1000 speed=3");
		Assert.True(engine.pitch > lowPitch);
		Assert.True(car.EngineTorque > 0);
		// With DriveWheelsFR at 0.25, the front wheel gets the 0.75 share of the same torque and
		// the rear wheel gets 0.25.
		Assert.Equal(8 * car.EngineTorque * 0.75f, scene.wheels[0].motorTorque);
		Assert.Equal(8 * car.EngineTorque * 0.25f, scene.wheels[2].motorTorque);

		scene.Play("1 UpArrow rpm=1000 speed=13");
		Assert.Equal(0, scene.wheels[2].motorTorque);
		Assert.Equal(0.97f, engine.pitch);
	}

	[Fact]
	public void BrakeBrakesThenReversesAtStandstillAndGasLeavesReverse()
	{
		scene.Play("10 S speed=5");
		Assert.False(car.R);
		Assert.Equal(1000, scene.wheels[0].brakeTorque);
		Assert.Equal(500, scene.wheels[3].brakeTorque);

		scene.Play("10 S");
		Assert.True(car.R);
		Assert.True(scene.wheels[3].motorTorque < 0);
		Assert.Equal(0, scene.wheels[3].brakeTorque);
		scene.Play("5 speed=-2");
		Assert.True(car.R);
		scene.Play("1 UpArrow speed=-2");
		Assert.False(car.R);
	}

	[Fact]
	public void HandbrakeLocksOnlyTheRearWheels()
	{
		scene.Play("5 ebrake tilt=0 speed=5");
		Assert.Equal(10000, scene.wheels[2].brakeTorque);
		Assert.Equal(10000, scene.wheels[3].brakeTorque);
		Assert.Equal(0, scene.wheels[0].brakeTorque);
		scene.Play("2 tilt=0 speed=5");
		Assert.Equal(0, scene.wheels[3].brakeTorque);
	}

	[Fact]
	public void SteersByKeysOnThePcAndByTiltOnThePhoneLessWithSpeedAndCountersSideways()
	{
		scene.Play("40 RightArrow");
		Assert.Equal(30, scene.wheels[0].steerAngle, 0.1f);
		scene.Play("40 LeftArrow speed=20");
		// 70 / 40 is integer division, so this is -30 / 2 = -15.
		Assert.Equal(-30f / (1 + 70 / 40), scene.wheels[1].steerAngle, 0.1f);
		scene.Play("40 tilt=-0.5 RightArrow");
		Assert.Equal(-15, scene.wheels[0].steerAngle, 0.1f);
		scene.Play("40 side=3 speed=10");
		// 3 / 11 * 30 / 1.3 ≈ 6.29 degrees.
		Assert.Equal(3f / 11 * 30 / 1.3f, scene.wheels[0].steerAngle, 0.1f);
	}

	[Fact]
	public void KeyboardGasAndBrakeDriveOnlyOnThePc()
	{
		scene.Play("5 W");
		Assert.True(car.EngineTorque > 0);
		scene.Play("5 DownArrow speed=5");
		Assert.Equal(1000, scene.wheels[0].brakeTorque);
		scene.Play("5 W tilt=0");
		Assert.Equal(0, car.EngineTorque);
	}

	[Fact]
	public void DriftScoresSidewaysSpeedOnlyOver30WithBothRearWheelsDownAndSlipping()
	{
		scene.Play("10 speed=5 side=4 slip=0,0.5");
		scene.Play("10 speed=10 side=4 air");
		scene.Play("10 speed=10 side=4 slip=0,0.2");
		Assert.Equal(0, scene.scoring.score);
		scene.Play("10 speed=10 side=-4 slip=0,-0.5");
		// Only this last run scores: 40 after ten steps is four per step, the size of side=-4 even
		// though it is negative.
		Assert.Equal(40, scene.scoring.score);
	}

	[Fact]
	public void WheelsFollowTheirCollidersAndSmokeAndSkidPastTheirOwnSlipThresholds()
	{
		scene.Play("10 slip=0.45,0.2");
		var rear = scene.wheels[2].transform;
		var front = scene.wheels[0].transform;
		Assert.Equal(10, rear.Find("Smoke").GetComponent<ParticleSystem>().emitted);
		Assert.True(rear.Find("Smoke").GetComponent<AudioSource>().volume > 0.5f);
		Assert.True(rear.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor").a > 0.2f);
		Assert.Equal(0, front.Find("Smoke").GetComponent<ParticleSystem>().emitted);
		Assert.Equal(0, front.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor").a);
		// 2.6 / (1 + 0.2 * 3) = 2.6 / 1.6 = 1.625.
		Assert.Equal(2.6f / (1 + 0.2f * 3), scene.wheels[0].forwardFriction.stiffness, 0.001f);
		Assert.Equal(front.position, front.parent.Find("wheel").position);
	}
}
