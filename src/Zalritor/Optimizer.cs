/*
 * Adjusts rendering cost at runtime to keep Game.s.fpsAvg near targetFPS. startOptimizer finds the
 * terrain, water, directional lights and reflection probes, and records the terrain's starting
 * distances and the current quality level as upper limits. Four seconds later it starts a loop.
 * Each pass compares the average FPS with the target, steps the quality level, terrain detail, LOD
 * bias, shadows, water reflection and probes down when FPS is too low and back up when it is high,
 * then waits longer the closer FPS is to the target. A debug Update toggles listed objects or
 * components with number keys.
 */
using System.Collections;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using Random = UnityEngine.Random;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using UnityStandardAssets.Water;

namespace Zalritor{
public class Optimizer : MonoBehaviour {
	
	public bool isEnabled=true;
	public float targetFPS=60f;
	
	public bool optimizeShadows=true;
	public bool optimizeLOD=true;
	
	/// <summary>
	/// Floor for the terrain basemap distance: the terrain is raised to it at start, and below it
	/// trees and foliage can be switched off.
	/// </summary>
	public float minBaseMapDistance=2000f;
    public float minDetailObjectDistance = 50f;
	private bool castShadows=true;
	private bool refProbesAreOn=true;

	
	[SerializeField] float minTreeDist=200f;
	
	
	
    public float minTreeBillboardDistance = 100f;
	
	
	[Space(10)][SerializeField] bool allowRuntimeDebugging=false;
	
	public GameObject[] dbActiveObjs;
	public MonoBehaviour[] dbEnabledComponents;
	/// <summary>
	/// Applied only when above zero, and before the terrain's distances are recorded as recovery
	/// limits.
	/// </summary>
	public float forceTerrainDetailDist=0;
	public float forceTerrainTreeDist=0;
	
	
	Terrain t;
	public Terrain assignTerrain;
	public Terrain terrainReflection;
    List<Light> dirLights;
	PlanarReflection planarReflection;
	WaterBase waterBase;
	int origReflectionMask;
	bool terrainWantsToCastShadows;
	
	ReflectionProbe[] refProbes;
	
	

	 public void startOptimizer(Terrain _terrain=null){
		 
		 if(!isEnabled){return;}
	
	
	
	
	//find the local terrain
	maxQualitySettingsLevel = QualitySettings.GetQualityLevel();
    if (_terrain!=null){
		t=_terrain;
		}else{
		t=assignTerrain;
		}
	
	// Fallback order: the argument, then assignTerrain, then any Terrain found in the scene.
	if(t==null){t=(Terrain)FindObjectOfType(typeof(Terrain));print("Optimizer: found terrain: "+t);}
	if(t!=null){print("Optimizer: Assigned Terrain: "+t.name);}


    refProbes = FindObjectsOfType<ReflectionProbe>();

    GameObject waterObj = GameObject.FindGameObjectWithTag("Water");

        if (waterObj != null)
        {
            waterBase = waterObj.GetComponent<WaterBase>();
            planarReflection = waterObj.GetComponent<PlanarReflection>();
			if(planarReflection){
				// Kept so the full reflection mask can be restored after it has been zeroed under
				// load.
				origReflectionMask=(int)planarReflection.reflectionMask;
			}

            



        }

        dirLights = new List<Light>();
        Light[] lights = FindObjectsOfType<Light>();
        foreach (Light light in lights)
        {
            if (light.type == LightType.Directional)
            {
                dirLights.Add(light);
            }
        }



    if(t!=null){
		 
		// Recorded so the shadow toggle turns terrain shadows back on only if the terrain had them
		// to begin with.
		terrainWantsToCastShadows=t.castShadows;
		 
		 if(t.basemapDistance<minBaseMapDistance){
		 t.basemapDistance=minBaseMapDistance;
		 }
		 
		 if(forceTerrainDetailDist>0){
		 t.detailObjectDistance=forceTerrainDetailDist;
		 }
		 
		 
		 if(forceTerrainTreeDist>0){
		 t.treeDistance=forceTerrainTreeDist;
		 }
		 
		 
	

         // Ceilings for recovery; they include any forced detail or tree distance set above.
         maxTreeBillboardDistance = t.treeBillboardDistance;
        maxDetailObjectDensity = t.detailObjectDensity;
        maxDetailObjectDistance = t.detailObjectDistance;
        maxTreeDist = t.treeDistance;
		 
		 }
	
	
	
	
	 Invoke("startSlowUpdate",4);
	 
	 }
	
	
	

	
	

	
	
	 void startSlowUpdate(){
	 StartCoroutine(slowUpdate());	 
	 }
	 
	private float maxTreeBillboardDistance = 0;
    private float maxDetailObjectDensity = 0;
    private float maxDetailObjectDistance = 0;
    private float maxTreeDist = 0;
	 
	 
     int maxQualitySettingsLevel;


    IEnumerator slowUpdate(){//main private function



            while (isEnabled){
                float dif = Game.s.fpsAvg - targetFPS;

                // The wait shrinks as FPS drifts from the target: dif 0 gives 1.5 + 10 = 11.5 s,
                // and dif −9 gives 1.5 + 10/10 = 2.5 s.
                float wait = 1.5f + 10 / (1+Mathf.Abs(dif));
            // Quality steps need a gap of more than 9 FPS either way; the level never drops below
            // 1 and never rises above the starting level.
            if (dif < -9){
                    
                    if (QualitySettings.GetQualityLevel() > 1) {
						QualitySettings.DecreaseLevel(false);

                    }
                
                }else if(dif > 9){
                    if (QualitySettings.GetQualityLevel() < maxQualitySettingsLevel){
                        QualitySettings.IncreaseLevel(false);
                      
                       



                    }
                
                }


           
                if (t != null) {
                    // When FPS is more than 8 below target, every terrain setting is pulled down
                    // one step; between −8 and 2, terrain settings are left unchanged.
                    if (dif < -8){

                        if (t.treeBillboardDistance > minTreeBillboardDistance)  t.treeBillboardDistance -= 5;
                        if (t.detailObjectDensity > .025f) t.detailObjectDensity -= .025f;
                        // Beyond −12 the density step is overridden and detail objects vanish
                        // entirely.
                        if (dif < -12) t.detailObjectDensity = 0;
                        // Detail distance shrinks by 30% per pass while above the minimum, then
                        // drops straight to 0.
                        if (t.detailObjectDistance > minDetailObjectDistance) {
					t.detailObjectDistance*=.7f;
					
				}else{
					
					t.detailObjectDistance=0;
					
				}
				
				// Tree distance also shrinks by 30%, but is held at minTreeDist instead of
				// reaching zero.
				if (t.treeDistance > minTreeDist) {
					t.treeDistance*=.7f;
					
				}else{
					t.treeDistance=minTreeDist;
				}
				
				if(t.heightmapPixelError<100f){
					t.heightmapPixelError+=2f;
				}

                        // Trees and foliage are switched off only once the basemap is already at
                        // the floor and FPS is more than 15 below target.
                        if (t.basemapDistance > minBaseMapDistance){
                            t.basemapDistance *= .7f;
                        }else{
                            if (dif < -15 && t.basemapDistance <= minBaseMapDistance){
                                t.drawTreesAndFoliage = false;
                            }
                        }


                        if (optimizeLOD&&QualitySettings.lodBias>1f) {
					QualitySettings.lodBias-=.1f;
				}
				
				if(optimizeShadows&&QualitySettings.shadowDistance>0f){
					// Shadow distance drops by the size of the FPS gap, so being 20 FPS short
					// removes 20 units in one pass.
					QualitySettings.shadowDistance-=Mathf.Abs(dif);
				}
               
			
		   }else if(dif>2){
						

                	// Recovery runs above 2: foliage comes back on, then each setting climbs in
                	// small steps toward its recorded maximum.
                	if(!t.drawTreesAndFoliage){
						t.drawTreesAndFoliage=true;
					}

				        	if ( t.treeBillboardDistance < maxTreeBillboardDistance){
							t.treeBillboardDistance += 5;
						}
						
						
					if (t.detailObjectDensity < maxDetailObjectDensity){
							t.detailObjectDensity +=.025f;
						}
				
				
				if (t.treeDistance <maxTreeDist) {
					t.treeDistance +=50;
					
				}
	
				if(t.detailObjectDistance < maxDetailObjectDistance) {
					t.detailObjectDistance+=5;
				}
				
				// Recovery can lift detail distance from 0 straight to the minimum in one pass.
				if(t.detailObjectDistance<minDetailObjectDistance){
					t.detailObjectDistance=minDetailObjectDistance;
				}
	
				if(t.heightmapPixelError>5f){
					t.heightmapPixelError-=2f;
				}
				
				// The basemap grows by 150 per pass until it reaches the fog end distance.
				if(t.basemapDistance <RenderSettings.fogEndDistance) {
					t.basemapDistance+=150;
				}
				
				if(t.basemapDistance<minBaseMapDistance){
					t.basemapDistance=minBaseMapDistance;
				}
				
				if(optimizeLOD&&QualitySettings.lodBias<3f) {
					QualitySettings.lodBias+=.1f;
				}
				
				if(optimizeShadows&&QualitySettings.shadowDistance<500f){
					QualitySettings.shadowDistance+=Mathf.Abs(dif);
				}
                    }

                   

                   



                    

		if(terrainReflection){
					// Keeps the reflection terrain's pixel error matched to the main terrain.
					terrainReflection.heightmapPixelError=t.heightmapPixelError;
				}

            }


                // Shadows switch off only below −20 and back on only above 2, so small swings do
                // not flip them; each change adds one extra wait.
                if (optimizeShadows){


                    if (dif > 2){
                        if ( !castShadows){
                            castShadows = true;
                            if (t != null && terrainWantsToCastShadows) {
                                t.castShadows=true;
                                    
                                }

                            yield return new WaitForSeconds(wait);
                        }
                    } else if (dif < -20){
                        if (castShadows){
                            castShadows = false;
                            if (t != null && terrainWantsToCastShadows) {
					t.castShadows=false;
					}
                            yield return new WaitForSeconds(wait);
                        }
                    }

                }//end if shadows




                // Water reflection is cut to no layers beyond −8 and restored only above 15, again
                // with an extra wait after any change.
                if (waterBase != null && planarReflection != null){

                    //scale reflection mask for water

                    if (dif > 15) {

                        if ((int)planarReflection.reflectionMask != origReflectionMask) {


                            planarReflection.reflectionMask =(LayerMask) origReflectionMask;

                            if (terrainReflection) {
                                terrainReflection.enabled=true;
                                
							}

                            yield return new WaitForSeconds(wait);

                        }

                    } else if (dif < -8f) {

                        if ((int)planarReflection.reflectionMask != 0)
                        {


                            planarReflection.reflectionMask = (LayerMask)0;

                            if (terrainReflection) {
                                terrainReflection.enabled=false;
                                
							}


                            yield return new WaitForSeconds(wait);

                        }
                    }





                }//end if water





                // Probes switch together, off below −10 and on above 2, and refProbesAreOn stops
                // them being toggled again on every pass.
                if (refProbes.Length > 0) {

		if(dif>2 &&!refProbesAreOn){
				refProbesAreOn=true;	
				foreach (ReflectionProbe refProbe in refProbes) {
                    refProbe.enabled = true;
                }
				
				}else if(dif<-10 &&refProbesAreOn) {
					refProbesAreOn=false;
					foreach (ReflectionProbe refProbe in refProbes) {
                    refProbe.enabled = false;
                }
				}
			}//end if refprobes


            yield return new WaitForSeconds(wait);


			} //end while
	}//end slow update
	

	//debug
	void Update() { 
		// Without left shift, key n toggles dbActiveObjs[n−1]; with left shift held, key n toggles
		// dbEnabledComponents[n−1].
		if(allowRuntimeDebugging){
			//aobj
			if( dbActiveObjs.Length>0 && !Input.GetKey(KeyCode.LeftShift)){
				for( int i = 1 ; i <= dbActiveObjs.Length ; i++){
					if( Input.GetKeyDown((i).ToString() ) ){
						int n=i-1;
						if(n<dbActiveObjs.Length){
							dbActiveObjs[n].SetActive(!dbActiveObjs[n].activeSelf);
							print("OBJECT: "+dbActiveObjs[n]+" ACTIVE= "+dbActiveObjs[n].activeSelf);
						}
					}
				}
			}
			
			//comp
			if( dbEnabledComponents.Length>0 && Input.GetKey(KeyCode.LeftShift)){
				for( int i = 1 ; i <= dbEnabledComponents.Length ; i++){
					if( Input.GetKeyDown((i).ToString() ) ){
						int n=i-1;
						if(n<dbEnabledComponents.Length){
							dbEnabledComponents[i-1].enabled=!dbEnabledComponents[i-1].enabled;
							print("COMPONENT: "+dbEnabledComponents[n]+" ENABLED= "+dbEnabledComponents[n].enabled);
						}
					}
				}
			}
		}
	}//end update
	
}
}//end namespace
