using UnityEngine;

public class EltaViaMobileDistortion : MonoBehaviour 
{
	Material Material;
	
	void Start ()
	{
		// Renderer.material gives this renderer its own material instance, so the changes stay
		// local.
		Material=GetComponent<Renderer>().material;
		
	}
	
	
	void Update () 
	{
		Vector4 waveAndDistance=Material.GetVector("_WaveAndDistance");
	
		float MyVal=waveAndDistance.w;


		// Each frame x rises and y falls by the same random step scaled by w, so x+y stays fixed.
		float sin=Time.deltaTime*0.1f*MyVal*Random.value;

		waveAndDistance.x+=sin;
		waveAndDistance.y-=sin;
		Material.SetVector("_WaveAndDistance", new Vector4(waveAndDistance.x,waveAndDistance.y,waveAndDistance.z,waveAndDistance.w));
		
	}
}
