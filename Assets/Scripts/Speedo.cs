/*
 * Draws a speedometer dial each GUI pass. It rotates the needle around the dial centre by an angle
 * interpolated from the Player car's speed between stopAngle and topSpeedAngle.
 */
using System;
using UnityEngine;

[Serializable]
public partial class Speedo : MonoBehaviour
{
	public Texture2D dialTex, needleTex;
	public Vector2 dialPos;
	public float topSpeed, stopAngle, topSpeedAngle, speed;
	
	public virtual void OnGUI ()
{
	speed=GameObject.FindGameObjectWithTag("Player").GetComponent<Car>().Speed;
	GUI.DrawTexture(new Rect(dialPos.x,dialPos.y,dialTex.width,dialTex.height),dialTex);
	Vector2 speedoCentre=new Vector2(dialPos.x + dialTex.width / 2,dialPos.y + dialTex.height / 2);
	Matrix4x4 matrixBackup=GUI.matrix;
	float currentSpeedPercentage=speed / topSpeed;
	// Lerp clamps, so any speed above topSpeed pins the needle at topSpeedAngle.
	float currentSpeedAngle=Mathf.Lerp(stopAngle,topSpeedAngle,currentSpeedPercentage);
	GUIUtility.RotateAroundPivot(currentSpeedAngle,speedoCentre);
	GUI.DrawTexture(new Rect(speedoCentre.x,speedoCentre.y - needleTex.height / 2,needleTex.width,needleTex.height),needleTex);
	GUI.matrix=matrixBackup;
	
}
	
}
