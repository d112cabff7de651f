/*
 * Polls the sky timeline once a second and brightens material emission and darkens fog toward both
 * ends of the timeline. eveningness measures distance from the timeline's midpoint; above 0.5 the
 * emission maps switch to nightTextures and back to dayTextures below it. The isNightTime flag
 * makes each switch happen once per crossing, while emission color and fog are recomputed every
 * poll.
 */
using UnityEngine;



[RequireComponent(typeof(uSkyManager))]

public class NightTexture : MonoBehaviour{

	public Material[] materials;
	public Texture[] dayTextures;
	public Texture[] nightTextures;

	private bool isNightTime = false;
	private uSkyManager skyManager;
	private Color fogColor;


	void Start () {

		fogColor = RenderSettings.fogColor;

		isNightTime = false;

		// dayTextures and nightTextures need at least as many entries as materials, matched by
		// index.
		for(int i = 0; i < materials.Length; i++){
			materials[i].mainTexture = dayTextures[i];
		}

		skyManager = transform.root.gameObject.GetComponent<uSkyManager>();

		InvokeRepeating("checkTime", 0,1);
	}


	void checkTime(){

		// Timeline01 0.5 gives 0, 0 or 1 gives 1; 0.8 gives 0.6, which counts as night.
		float eveningness = Mathf.Abs(0.5f - skyManager.Timeline01) * 2;

		if(eveningness > 0.5f){ //night time?

			if(isNightTime == false){

				isNightTime = true;
				for(int i = 0; i < materials.Length; i++){
					materials[i].SetTexture("_EmissionMap", nightTextures[i]);
				}

			}

		}else{ //day time.

			if(isNightTime == true){

				isNightTime = false;
				for(int i = 0; i < materials.Length; i++){
					materials[i].SetTexture("_EmissionMap", dayTextures[i]);
				}

			}

		}

		// Emission grey ranges from 0 at midpoint to 0.8 at the ends.
		float emissionTex = eveningness * 0.8f;

		for(int i = 0; i < materials.Length; i++){
			materials[i].SetColor("_EmissionColor", new Color(emissionTex, emissionTex, emissionTex));
		}

		// Scales from the fog color read in Start, so at eveningness 1 the fog keeps 20% of it.
		RenderSettings.fogColor = fogColor * (1 - eveningness * 0.8f);

	}

}
