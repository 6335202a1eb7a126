/*
 * Stores gas, brake and handbrake flags from the three setters and copies them each physics step
 * onto the Car component of the object tagged Player.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public partial class AndroidControls : MonoBehaviour
{
	public GameObject Car;
	public bool Gas, Brake, EBrake;
	
	public virtual IEnumerator Start ()
{
	yield return new WaitForSeconds(0.01f);
	// After the delay this replaces any Car value assigned in the Inspector.
	Car=GameObject.FindGameObjectWithTag("Player");
	
	
}
	
public virtual void SetGas (bool gas)
{
	this.Gas=gas;
	
	
}
	
public virtual void SetBrake (bool brake)
{
	this.Brake=brake;
	
	
}
	
public virtual void SetEBrake (bool ebrake)
{
	this.EBrake=ebrake;
	
	
}
	
public virtual void FixedUpdate ()
{
	Car.GetComponent<Car>().Gas=Gas;
	Car.GetComponent<Car>().Brake=Brake;
	Car.GetComponent<Car>().EBrake=EBrake;
	
	
}
	
}
