/*
 * Drives a car built on four WheelColliders. Start turns MaxEngineTorque into per-gear speed
 * thresholds, finds the colliders and wheel meshes, lowers the center of mass and paints two
 * materials from PlayerPrefs. FixedUpdate does the real work each step: it auto-shifts, smooths
 * RPM, shapes the engine sound, reports drifts to the "Scoring" object, reads steering, sets
 * steer, motor and brake torque, then syncs wheel meshes and retunes tire friction. The
 * AudioSource pitch also acts as the rev limiter: drive torque scales with pitch and is cut once
 * pitch reaches 0.97*EnginePitch. GearUp and GearDown hold Clutch true for half of ShiftTime,
 * which zeroes torque and blocks new shifts until the wait ends.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Car : MonoBehaviour
{
	public int MaxEngineTorque;
	
	/// <summary>
	/// Added to MaxEngineTorque in both the forward and reverse torque formulas.
	/// </summary>
	public int  TunedPower;
	public int  EngineTorque;            //Torque
    public int  BrakeTorque;
	/// <summary>
	/// Splits torque and limiter braking between axles: 1 sends everything to the rear wheels, 0 to
	/// the front, and values in between split it. At 0.5 or more, RPM is read from the rear wheels.
	/// </summary>
	public float DriveWheelsFR = 1;   //Front rear drive
	public WheelCollider FL;
    public WheelCollider RL;
	public WheelCollider FR;
    public WheelCollider RR;

	public Transform FLWheel;
    public Transform RLWheel;
	public Transform FRWheel;
    public Transform RRWheel;

	/// <summary>
	/// Start overwrites the Inspector values. Each entry is a Speed threshold for its gear, not a
	/// ratio. It must not be empty, because Gears[G] is read every physics step.
	/// </summary>
	public int[]  Gears;              //Список передач        
	
	/// <summary>
	/// Index into Gears. GearUp and GearDown keep it between 0 and Gears.Length-1.
	/// </summary>
	public int  G;                 // gear
    public float ShiftTime = 0.3f;            //Gear - Время переключения
    /// <summary>
    /// True while a shift coroutine waits. FixedUpdate then zeroes all motor torque and skips
    /// throttle and auto-shift logic.
    /// </summary>
    public bool  Clutch;  //Clutch
	/// <summary>
	/// Reverse mode. It is set by holding Brake while nearly stopped and cleared by Gas or by
	/// releasing Brake when nearly stopped.
	/// </summary>
	public bool  R;                      //Reverse - задняя
	
	/// <summary>
	/// Rigidbody velocity in the car's own axes (x sideways, z forward). Steering and friction read
	/// the value stored on the previous step, because it is refreshed partway through FixedUpdate.
	/// </summary>
	public Vector3 localVel;
	
	public float Xaxis;
	
	public bool EBrake;
	
	public WheelHit FLhit;
	public WheelHit FRhit;
	public WheelHit RLhit;
	public WheelHit RRhit;
	//=========================CONTROLS==================
	public bool Gas;	
	
	public bool Brake;	
	
	/// <summary>
	/// Rigidbody speed in m/s times 3.5, rounded to an int. It is compared directly against the
	/// Gears thresholds.
	/// </summary>
	public int Speed;	
	
	public float RPM;
	
	public float Angle;	
	
	public float MaxAngle;		
		
	/// <summary>
	/// Scales the pitch targets and the 0.97 limiter, so a higher value revs the sound higher for
	/// the same RPM.
	/// </summary>
	public float EnginePitch = 1;	
	
	public Material BodyMaterial;
	public Material wheels_colorMaterial;
	
	
		

	
	//==========================INITIALISE========================
	
	public void Start () {
		  
		// Example with MaxEngineTorque 500: gear 0 gets 500*0.11*1 = 55, gear 1 gets 55*(1+1/0.7)
		// ≈ 133. Index 5 uses 0.12 instead, giving 60*(1+5/0.7) ≈ 488. The clamp keeps the inputs
		// between 300 and 800.
		for ( var i = 0; i < Gears.Length; i++){                    //Высчитываем передачи           
        	if(i!=5)
        		Gears[i] = (int)(Mathf.Clamp(MaxEngineTorque, 300, 800) * 0.11f * (1+(i/0.7f))); 
        	else
        		Gears[i] = (int)(Mathf.Clamp(MaxEngineTorque, 300, 800) * 0.12f * (1+(i/0.7f)));
       }
		
		//SETUP  
		//FL WheelCollider
		FL = transform.Find("FL/Collider").GetComponent<WheelCollider>();   
		// Transform.Find returns null when a child path is missing, so the GetComponent calls here
		// would throw.
		FR = transform.Find("FR/Collider").GetComponent<WheelCollider>(); 
		RL = transform.Find("RL/Collider").GetComponent<WheelCollider>();
		RR = transform.Find("RR/Collider").GetComponent<WheelCollider>();
		
		FLWheel = transform.Find("FL/Wheel");                                     //High detailed wheel
		FRWheel = transform.Find("FR/Wheel");
		RLWheel = transform.Find("RL/Wheel");
		RRWheel = transform.Find("RR/Wheel");
        	
			
		//======================SET UP CENTER OF MASS==============================
		
		        Vector3 temp = GetComponent<Rigidbody>().centerOfMass;
                // Local-space offset below the body, which makes the car harder to roll over.
                temp.y = -0.3f;// center mass lower for stables
                GetComponent<Rigidbody>().centerOfMass = temp;
			

		// Update Car Paint
		BodyMaterial.color = new Color(
					PlayerPrefs.GetFloat("body_color_r"),
					PlayerPrefs.GetFloat("body_color_g"),
					PlayerPrefs.GetFloat("body_color_b")
				) ;
		
		// GetFloat returns 0 for keys that were never saved, so unset colors come out black.
		wheels_colorMaterial.color = new Color(
					PlayerPrefs.GetFloat("wheels_color_r"),
					PlayerPrefs.GetFloat("wheels_color_g"),
					PlayerPrefs.GetFloat("wheels_color_b")
				) ;
		
		print(
			PlayerPrefs.GetFloat("body_color_r") + " " +
					PlayerPrefs.GetFloat("body_color_g") + " " +
					PlayerPrefs.GetFloat("body_color_b")
		);
			
			
			
			

	}


	//==================Clutch==========================
	
	public void Update (){
		
		// Manual shifting is ignored mid-shift and in reverse.
		if(!Clutch && !R){
			if (Input.GetKeyDown(KeyCode.LeftShift)) StartCoroutine(GearUp()); //Shifting Up
     		if (Input.GetKeyDown(KeyCode.LeftControl)) StartCoroutine(GearDown()); //Shifting Down
	 	}
	
	}
	
	
	

	public IEnumerator GearUp(){
        Clutch = true;
        yield return new WaitForSeconds(ShiftTime/2);
        // The gear changes only after the wait, so torque stays cut for the full half-shift.
        if(G < Gears.Length-1) G++; 
        Clutch = false;
     }
     
      public IEnumerator GearDown(){
        Clutch = true;
        yield return new WaitForSeconds((ShiftTime/2));
        if(G > 0) G--; 
        Clutch = false;
     }
	
	
	 
	//=================================PHYSICS==================================

		public void FixedUpdate () {
		
		if(!Clutch){
			// Uses Speed from the previous step, because Speed is recomputed below. Example with
			// gear 1 at 133: shift up at Speed ≥ 126.7, shift down at Speed ≤ 44.3.
			if (Speed >= Gears[G]/1.05f)  StartCoroutine(GearUp()); 
     		if (Speed <= Gears[G]/3f && G != 0)  StartCoroutine(GearDown());
     	}
		
			// Lerp by 0.15 moves RPM 15% toward the driven axle's average wheel rpm each step.
			if(DriveWheelsFR >= 0.5f) 
		        	RPM = Mathf.Lerp(RPM, ((RL.rpm + RR.rpm)/2),0.15f);
			else 
		        	RPM = Mathf.Lerp(RPM, ((FL.rpm + FR.rpm)/2),0.15f);
		
				

		if(Clutch) {
			// While rolling, the sound eases quietly down. When nearly stopped with Gas, pitch
			// climbs 0.03 per step until 0.97 and then drops 0.185, giving a revving sawtooth.
			if (Speed > 5 ){
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 0.5f, 0.2f);
                                        GetComponent<AudioSource>().pitch = Mathf.Lerp(GetComponent<AudioSource>().pitch, 0.1f, 0.02f);
			}
			else if(Gas){
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 1,0.25f);
				if(GetComponent<AudioSource>().pitch < 0.97f)
					GetComponent<AudioSource>().pitch += 0.03f;
				else
					GetComponent<AudioSource>().pitch -= 0.185f;
			}else{
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 0.5f, 0.25f);
				if(GetComponent<AudioSource>().pitch > 0.1f)
					GetComponent<AudioSource>().pitch -= 0.01f;
			}
			
			// Zeroing EngineTorque also keeps the later motorTorque lines at 0 while Clutch is
			// held.
			FL.motorTorque = 0;
			FR.motorTorque = 0;
			RL.motorTorque = 0;
			RR.motorTorque = 0;
			EngineTorque = 0;
		}
		
		Speed = (int)Mathf.Round(GetComponent<Rigidbody>().velocity.magnitude * 3.5f);

		if (!Clutch){
			if(Gas)
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 1, 0.2f);
			else if(R)
				GetComponent<AudioSource>().volume = Mathf.Lerp(GetComponent<AudioSource>().volume, 1, 0.2f);
			
			// Pitch follows RPM relative to the gear threshold. Example with G=1, Gears[1]=133,
			// RPM 700: 700/1330 ≈ 0.53, plus 0.1 gives a target of ≈ 0.63, clamped to 0.1..1.
			if(G!=0 )
				GetComponent<AudioSource>().pitch = Mathf.Clamp(Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RPM /(Gears[G]*10)))*EnginePitch, 0.1f) , 0.1f, 1);
			else if(Gas && Mathf.Abs(RPM) < 130)
				GetComponent<AudioSource>().pitch = Mathf.Clamp(Mathf.Lerp(GetComponent<AudioSource>().pitch, 0.9f/(1+RPM/130), 0.05f), 0.1f, 1);
													
			else
				GetComponent<AudioSource>().pitch = Mathf.Clamp(Mathf.Lerp(GetComponent<AudioSource>().pitch, (0.1f + Mathf.Abs(RPM/(Gears[G]*10)))*EnginePitch, 0.1f), 0.1f, 1);
		}
		
		
		//======================================Drifting======================================
		WheelHit RLhit = new WheelHit();
		WheelHit RRhit = new WheelHit();
		
		// Rear wheels only, and both must touch the ground. The reported amount is the sideways
		// speed from the previous step's localVel.
		if(Speed > 30){												//Drifting over 30 km/h
		RR.GetGroundHit(out RRhit);
		RL.GetGroundHit(out RLhit);
		if(RRhit.collider != null && RLhit.collider != null){//If Right Wheel and Left Wheel on Ground
		if(Mathf.Abs(RRhit.sidewaysSlip) > 0.3f || Mathf.Abs(RLhit.sidewaysSlip) > 0.3f)//If Drifting - Slip > 0.3
		GameObject.FindGameObjectWithTag("Scoring").SendMessage("Drifting", Mathf.Abs(localVel.x));
		 
		}
		}
		//================================Drifting End========================================
		
		
		//================================For PC Input========================================
		if(Application.platform == RuntimePlatform.WindowsEditor) {
			// Gas and Brake are set only here, so off the Windows editor they keep whatever other
			// code assigns. Steering comes from accelerometer tilt there.
			Main();
			if(Input.GetKey(KeyCode.RightArrow)) Xaxis = 1;
			if(Input.GetKey(KeyCode.LeftArrow)) Xaxis = -1;
			if(!Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)) Xaxis = 0;
		}
		
		else Xaxis = Input.acceleration.x;
		//================================For PC End==========================================
		
		
		localVel = transform.InverseTransformDirection(GetComponent<Rigidbody>().velocity);
		
		//Car Turn
			Angle = Mathf.Clamp((localVel.x)/(1+Mathf.Abs(localVel.z))*MaxAngle/1.3f + Xaxis*MaxAngle/(1+Speed/40), -MaxAngle, MaxAngle);
			// Front wheels move 20% of the way toward Angle each step, softening sudden input.
			FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, Angle, 0.2f), -MaxAngle, MaxAngle);
			FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, Angle, 0.2f), -MaxAngle, MaxAngle);
		//End
		
		if(GetComponent<AudioSource>().pitch/EnginePitch >= 0.97f && Speed >= Gears[G]){
			EngineTorque = 0;
			GetComponent<AudioSource>().pitch = 0.97f*EnginePitch; //Speed Limit
			FL.brakeTorque = 100*(1-DriveWheelsFR);
			FR.brakeTorque = 100*(1-DriveWheelsFR);
			RL.brakeTorque = 100*DriveWheelsFR;
			RR.brakeTorque = 100*DriveWheelsFR;
		}else{
			FL.brakeTorque = 0;
			FR.brakeTorque = 0;
		}

		//Decide Wheels Drive Based on DriveWheelsFR: 1=Rear-Wheel Drive, 0=Front-Wheel Drive or in-Between for Powersliding
		FL.motorTorque = (8*EngineTorque)*(1-DriveWheelsFR);
	   	FR.motorTorque = (8*EngineTorque)*(1-DriveWheelsFR);
		RL.motorTorque = (8*EngineTorque)*DriveWheelsFR;
		RR.motorTorque = (8*EngineTorque)*DriveWheelsFR;
		
		//Move with Forward-Reverse logic. Since Unity can't have Brake and still Drive
		//if Brake is pressed, EngineTorque is 0
		//if Reverse is pressed, EngineTorque is 0 but Brake is applied, Brake applied till 0 vel, then Reverse
		if(!Clutch){
		if(!R){                                                                        			//Forward	

		if (Gas) { 
			// Torque grows with engine pitch (clamped to 0.5..1) and shrinks in higher gears.
			// Example: 500 torque, pitch 0.5, Gears[G] 133: 500*0.7/1.665 ≈ 210.
			EngineTorque = (int)((MaxEngineTorque + TunedPower)*Mathf.Clamp((GetComponent<AudioSource>().pitch*1.4f), 0.5f, 1)/(1 + Gears[G]/200f)); //if not shifting					
			FL.brakeTorque = 0;
			FR.brakeTorque = 0;
			RL.brakeTorque = 0;
			RR.brakeTorque = 0;
		}
		else	EngineTorque = 0;
		}else if(Gas) R = false;
		}
		
		if(Brake){
		    	// Holding Brake at a near standstill switches into reverse, so the same key first
		    	// brakes and then backs up.
		    	if(GetComponent<Rigidbody>().velocity.magnitude <= 0.2f ){
		      		R = true;
				}

				if(!R){
					FL.brakeTorque = 10*BrakeTorque;
			    	FR.brakeTorque = 10*BrakeTorque;
			    	// Rear wheels get half the brake torque of the fronts, and integer division
			    	// drops any odd remainder.
			    	RL.brakeTorque = 10*BrakeTorque/2;
			    	RR.brakeTorque = 10*BrakeTorque/2;
				}
				
			if(R){																		//Reverse
					FL.brakeTorque = 0;
			    	FR.brakeTorque = 0;
			    	RL.brakeTorque = 0;
			    	RR.brakeTorque = 0;
				if(GetComponent<AudioSource>().pitch/EnginePitch >= 0.97f){
			    	GetComponent<AudioSource>().pitch = 0.97f*EnginePitch; //Speed Limit Backwards
					EngineTorque = 0;
						FL.brakeTorque = 100*(1-DriveWheelsFR);
						FR.brakeTorque = 100*(1-DriveWheelsFR);
						RL.brakeTorque = 100*DriveWheelsFR;
						RR.brakeTorque = 100*DriveWheelsFR;
			    }
			    else{
					// (MaxEngineTorque+TunedPower)/2 is integer division. Example: 500 and
					// Gears[G] 133 give -250/2.023 ≈ -123 after truncation toward zero.
					EngineTorque = (int)(-((MaxEngineTorque + TunedPower)/2)/(1 + Gears[G]/130f));
					FL.brakeTorque = 0;
			    	FR.brakeTorque = 0;
			    }
			}
		}
		else {
			// Releasing Brake at a near standstill returns to forward mode.
			if(GetComponent<Rigidbody>().velocity.magnitude <= 0.2f ) R = false; 
			
			if(EBrake){																	//Handbrake
				// Only the rear wheels lock. Without EBrake, every brake is released, including
				// the limiter's drag from above.
				RL.brakeTorque = 10000;
				RR.brakeTorque = 10000;
			}
			else {
				FL.brakeTorque = 0;
				FR.brakeTorque = 0;
				RL.brakeTorque = 0;
				RR.brakeTorque = 0;
			}
		}
		//Sync Local Wheel Graphics
		ApplyLocalPositionToVisuals(FL);
		ApplyLocalPositionToVisuals(FR);
		ApplyLocalPositionToVisuals(RL);
		ApplyLocalPositionToVisuals(RR);
				
		//Wheels Friction, simulates sideways grip of tires.
			SetFriction(FL);
			SetFriction(FR);
			SetFriction(RL);
			SetFriction(RR);
		
	
	}
	
	//=====================SYNC OF GRAPHICS========================
	
	
	 
	 public void ApplyLocalPositionToVisuals(WheelCollider collider) //Sync Wheels
	{
            // Looks for a child named "wheel" next to the collider, not the Transforms cached in
            // Start.
            Transform visualWheel = collider.transform.parent.transform.Find("wheel");
	  
	 	Vector3 position;
	  	Quaternion rotation;
	  	// World pose includes suspension travel, steering and spin, so copying it keeps the mesh
	  	// matched to the collider.
	  	collider.GetWorldPose(out position, out rotation);
            
	  	visualWheel.transform.position = position;
	  	visualWheel.transform.rotation = rotation;
           
        }
        
	
	//============================= FRICTION==============================
	
	 
	 public void SetFriction(WheelCollider wheel) {

		WheelHit hit = new WheelHit();
       	wheel.GetGroundHit(out hit);
					
		// WheelFrictionCurve is a struct, so it has to be copied, edited and assigned back to take
		// effect.
		WheelFrictionCurve f_sideways = wheel.sidewaysFriction;
		WheelFrictionCurve f_forward = wheel.forwardFriction;
		
		// Grip falls with sideways speed and forward wheelspin, and speed softens the wheelspin
		// penalty. Example with no slip and no sideways speed: 1.15 at Speed 0, 1.725 at Speed
		// 100.
		f_sideways.stiffness = 2.3f/(1+Mathf.Abs(localVel.x)/100)/(1+(1+Mathf.Abs(hit.forwardSlip) * 15)/(1+Speed/50f));
		// Forward grip drops as the tire slides sideways. Example: sidewaysSlip 0.2 gives 2.6/1.6
		// = 1.625.
		f_forward.stiffness = 2.6f/(1+Mathf.Abs(hit.sidewaysSlip) * 3);

		wheel.forwardFriction = f_forward;
		wheel.sidewaysFriction = f_sideways;
		
		if ((wheel != FL) && (wheel != FR)) {
			// Rear tires smoke and skid at lower slip (0.4 forward, 0.3 sideways) than front tires
			// (0.5 each). While slipping, one particle is emitted per step, and the trail tint
			// fades toward alpha 0.5.
			if ((Mathf.Abs(hit.forwardSlip) > 0.4f) || (Mathf.Abs(hit.sidewaysSlip) > 0.3f)) {
				wheel.transform.Find("Smoke").GetComponent<ParticleSystem>().Emit(1);
				wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume = Mathf.Lerp(wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume, 1.0f, 0.15f);
				wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.SetColor("_TintColor", Color.Lerp(wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor"),new Color(0, 0, 0, 0.5f), 0.1f));
			}
			else {
				// Without slip, smoke sound and skid tint fade to zero instead of stopping
				// abruptly.
				wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume = Mathf.Lerp(wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume, 0.0f, 0.15f);
				wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.SetColor("_TintColor", Color.Lerp(wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor"), new Color(0, 0, 0, 0.0f), 0.2f));
			}
		}
		else {
			if ((Mathf.Abs(hit.forwardSlip) > 0.5f) || (Mathf.Abs(hit.sidewaysSlip) > 0.5f)) {
				wheel.transform.Find("Smoke").GetComponent<ParticleSystem>().Emit(1);
				wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume = Mathf.Lerp(wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume, 1.0f, 0.15f);
				wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.SetColor("_TintColor", Color.Lerp(wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor"), new Color(0, 0, 0, 0.5f), 0.1f));
			}
			else {
				wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume = Mathf.Lerp(wheel.transform.Find("Smoke").GetComponent<AudioSource>().volume, 0.0f, 0.15f);
				wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.SetColor("_TintColor", Color.Lerp(wheel.transform.Find("Skid").GetComponent<TrailRenderer>().material.GetColor("_TintColor"), new Color(0, 0, 0, 0.0f), 0.2f));
			}

		}
	}
	//=========================CONTROLS==================

	
	public void Main () {		
		
		// Gas and Brake follow the held keys every step, so releasing a key clears its flag
		// immediately.
		if ( Input.GetKey(KeyCode.UpArrow) ||  Input.GetKey(KeyCode.W)) Gas = true; else Gas = false;
		if ( Input.GetKey(KeyCode.DownArrow) ||  Input.GetKey(KeyCode.S)) Brake = true; else Brake = false;

		
		}
	
	}
