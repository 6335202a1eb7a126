/*
 * Accumulates a drift score that other code raises through Drifting.
 */
using UnityEngine;

public class Scoring : MonoBehaviour
{
	public float score;
	
	//=========================DRIFT SCORE==================
	
	public void Drifting (float amount) {
		score += amount;
	}
}
