using UnityEngine;

/// <summary>
/// Empty MonoBehaviour; attaching it adds no behaviour to the object.
/// </summary>
public class sample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
