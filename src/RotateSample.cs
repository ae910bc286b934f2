using UnityEngine;

public class RotateSample : MonoBehaviour
{
	/// <summary>
	/// iTween RotateBy sample script.
	/// </summary>
	void Start ()
	{
		// RotateBy takes fractions of a full turn, so 0.25 swings 90 degrees and back.
		iTween.RotateBy( gameObject, iTween.Hash( "x", .25, "easeType", "easeInOutBack", "loopType", "pingPong", "delay", .4 ) );
	}
}
