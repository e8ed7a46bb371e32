/*
 * Each frame, reads the material's _WaveAndDistance vector, then shifts x up and y down by one
 * random step scaled by w and frame time.
 */
using UnityEngine;

public class EltaViaMobileDistortion : MonoBehaviour 
{
	Material Material;
	
	void Start ()
	{
		Material=GetComponent<Renderer>().material;
		
	}
	
	
	void Update () 
	{
		Vector4 waveAndDistance=Material.GetVector("_WaveAndDistance");

		float step=Time.deltaTime*0.1f*waveAndDistance.w*Random.value;

		waveAndDistance.x+=step;
		waveAndDistance.y-=step;
		Material.SetVector("_WaveAndDistance", waveAndDistance);
		
	}
}
