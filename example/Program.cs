// The example host: plays the Unity engine's part for the game's scripts. It builds the scene, feeds each line of standard input
// (a number of steps, then what holds during them) to the scripts, runs the frames and prints what they computed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

string[] colours = { "body_color_r", "body_color_g", "body_color_b", "wheels_color_r", "wheels_color_g", "wheels_color_b" };
// Arguments fill the colour keys in this order before Build, so Car.Start reads them. Extras are
// ignored, and a non-number throws.
for (int i = 0; i < args.Length && i < colours.Length; i++) PlayerPrefs.SetFloat(colours[i], float.Parse(args[i]));
var scene = Scene.Build();
string line;
while ((line = Console.ReadLine()) != null)
{
	if (!scene.Play(line)) continue;
	var car = scene.car;
	var engine = car.GetComponent<AudioSource>();
	Console.WriteLine($"Car: G={car.G} Speed={car.Speed} RPM={car.RPM:0} R={car.R} Clutch={car.Clutch} Gas={car.Gas} Brake={car.Brake} EBrake={car.EBrake} EngineTorque={car.EngineTorque} pitch={engine.pitch:0.##} volume={engine.volume:0.##}");
	// wheels holds the player car's four, then the second car's four, each in FL FR RL RR order.
	Console.WriteLine("  wheels (motor, brake, steer, smoke, skid): " + string.Join(" ", scene.wheels.Take(4).Select(Wheel)));
	Console.WriteLine($"Scoring: score={scene.scoring.score:0.##}");
	Console.WriteLine($"Camera: position={scene.cam.transform.position} yaw={scene.cam.transform.eulerAngles.y:0.#}");
	Console.WriteLine($"Speedo: needle={scene.Needle():0.#}");
	Console.WriteLine($"CarControle: currentSpeed={scene.other.currentSpeed} " + string.Join(" ", scene.wheels.Skip(4).Select(Wheel)));
}

static string Wheel(WheelCollider w)
{
	var skid = w.transform.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor");
	return $"{w.transform.parent.gameObject.name}({w.motorTorque:0}, {w.brakeTorque:0}, {w.steerAngle:0.#}, {w.transform.Find("Smoke").GetComponent<ParticleSystem>().emitted}, {skid.a:0.##})";
}

// The scene that Unity would load: the player's car, the touch buttons, the chase camera, the speedometer, a second car and the drift score.
public class Scene
{
	public Car car;
	public AndroidControls controls;
	public CarCameraScript cam;
	public Speedo speedo;
	public CarControleScript other;
	public Scoring scoring;
	public List<WheelCollider> wheels = new List<WheelCollider>();

	public static Scene Build()
	{
		var scene = new Scene();
		var player = new GameObject("Car") { tag = "Player" };
		player.AddComponent<Rigidbody>();
		player.AddComponent<AudioSource>();
		var car = scene.car = player.AddComponent<Car>();
		car.MaxEngineTorque = 400;
		// Six gears, so index 5 takes the 0.12 factor; with 400 the tops run from 44 to 390.
		car.Gears = new int[6];
		car.BrakeTorque = 100;
		car.MaxAngle = 30;
		car.BodyMaterial = new Material();
		car.wheels_colorMaterial = new Material();
		scene.AddWheels(player);
		// This child is tagged CAM, so the camera follows it, not the car itself.
		Child(player, "Camera target", new Vector3(0, 1, 0)).tag = "CAM";

		scene.controls = new GameObject("Touch buttons").AddComponent<AndroidControls>();
		scene.cam = new GameObject("Camera").AddComponent<CarCameraScript>();
		var speedo = scene.speedo = new GameObject("Speedo").AddComponent<Speedo>();
		speedo.dialTex = new Texture2D(256, 256);
		speedo.needleTex = new Texture2D(100, 8);
		speedo.dialPos = new Vector2(20, 20);
		speedo.topSpeed = 240;
		speedo.stopAngle = -120;
		speedo.topSpeedAngle = 120;

		var second = new GameObject("Second car");
		second.AddComponent<Rigidbody>();
		var other = scene.other = second.AddComponent<CarControleScript>();
		var meshes = scene.AddWheels(second);
		(other.FL, other.FR, other.RL, other.RR) = (scene.wheels[4], scene.wheels[5], scene.wheels[6], scene.wheels[7]);
		(other.FLTrans, other.FRTrans, other.RLTrans, other.RRTrans) = (meshes[0], meshes[1], meshes[2], meshes[3]);

		// Car finds this object by tag whenever it drifts.
		scene.scoring = new GameObject("Scoring") { tag = "Scoring" }.AddComponent<Scoring>();
		return scene;
	}

	// One input line: a number of steps, then the words for what holds during them. False when the line holds no steps.
	public bool Play(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return false;
		if (!int.TryParse(words[0], out int steps)) { Console.Error.WriteLine("not a number of steps: " + words[0]); return false; }
		bool gas = false, brake = false, ebrake = false, air = false;
		float speed = 0, side = 0, rpm = 0, forwardSlip = 0, sidewaysSlip = 0;
		// Keys and tilt reset per line, so a held key must be repeated on each line. tilt switches
		// to Android, where Car reads no keys.
		Input.keys.Clear();
		Input.acceleration = new Vector3();
		Application.platform = RuntimePlatform.WindowsEditor;
		foreach (var word in words.Skip(1))
		{
			try
			{
				var parts = word.Split('=');
				// slip takes two comma-separated values; fewer, or a non-number, is reported as an
				// unknown word.
				var value = parts.Length > 1 ? parts[1].Split(',').Select(float.Parse).ToArray() : null;
				switch (parts[0])
				{
					case "gas": gas = true; break;
					case "brake": brake = true; break;
					case "ebrake": ebrake = true; break;
					case "air": air = true; break;
					case "tilt": Input.acceleration.x = value[0]; Application.platform = RuntimePlatform.Android; break;
					case "speed": speed = value[0]; break;
					case "side": side = value[0]; break;
					case "rpm": rpm = value[0]; break;
					case "slip": (forwardSlip, sidewaysSlip) = (value[0], value[1]); break;
					// Any other word must spell a KeyCode exactly.
					default: Input.keys.Add(Enum.IsDefined(typeof(KeyCode), word) ? Enum.Parse<KeyCode>(word) : throw new FormatException()); break;
				}
			}
			catch (Exception) { Console.Error.WriteLine("unknown word: " + word); }
		}
		controls.SetGas(gas);
		controls.SetBrake(brake);
		controls.SetEBrake(ebrake);
		// Both cars get the same velocity: side along x and speed along z, in m/s.
		car.GetComponent<Rigidbody>().velocity = other.GetComponent<Rigidbody>().velocity = new Vector3(side, 0, speed);
		foreach (var wheel in wheels)
		{
			wheel.rpm = rpm;
			// air leaves the hit without a collider, so no wheel counts as grounded and drifting
			// scores nothing.
			wheel.hit = air ? new WheelHit() : new WheelHit { collider = wheel, forwardSlip = forwardSlip, sidewaysSlip = sidewaysSlip };
		}
		Engine.Run(steps);
		return true;
	}

	// The speedometer needle's angle on the screen that OnGUI drew; the screen is cleared for the next frames.
	public float Needle()
	{
		// The needle's rotation is read back from its draw matrix as atan2(m10, m00). With none
		// drawn, the default matrix gives 0.
		var needle = GUI.screen.FindLast(drawn => drawn.texture == speedo.needleTex).matrix;
		GUI.screen.Clear();
		return MathF.Atan2(needle.m10, needle.m00) * 180 / MathF.PI;
	}

	Transform[] AddWheels(GameObject body)
	{
		var meshes = new List<Transform>();
		foreach (var name in new[] { "FL", "FR", "RL", "RR" })
		{
			var wheel = Child(body, name);
			// Left wheels sit at x -0.8 and front wheels at z 1.3.
			var collider = Child(wheel, "Collider", new Vector3(name[1] == 'L' ? -0.8f : 0.8f, 0.35f, name[0] == 'F' ? 1.3f : -1.3f));
			var wheelCollider = collider.AddComponent<WheelCollider>();
			wheelCollider.radius = 0.35f;
			wheels.Add(wheelCollider);
			var smoke = Child(collider, "Smoke");
			smoke.AddComponent<ParticleSystem>();
			smoke.AddComponent<AudioSource>().volume = 0;
			Child(collider, "Skid").AddComponent<TrailRenderer>().material = new Material();
			// The mesh is named "wheel" beside Collider, where ApplyLocalPositionToVisuals looks
			// for it.
			meshes.Add(Child(wheel, "wheel").transform);
		}
		return meshes.ToArray();
	}

	static GameObject Child(GameObject parent, string name, Vector3 position = default)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.position = position;
		return child;
	}
}
