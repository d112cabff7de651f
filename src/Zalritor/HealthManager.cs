/*
 * Shows a floating health bar for three seconds after each health update. updateHealth stores the
 * value and starts the timer. Update then scales the green bar by health, grows the bar with
 * camera distance, lifts it above the object and hides it once the timer runs out. Awake must find
 * a HealthBar child for any of this to work.
 */
using UnityEngine;

namespace Zalritor {
public class HealthManager : MonoBehaviour {

	public float healthBarYPosCoef = -2f;
	public float healthBarMinSize = 3f;

	Transform healthBarGreenTF;

	Transform tf;
	GameObject healthBarObj;

	float health;
	float healthBarScaleCoef;
	float cShowHealth = 0f;

	float armorCoef = 1f;
	PlayerEntity pentity;

	void Awake(){
		tf = base.transform;

		if(tf.Find("HealthBar")){
			healthBarObj = tf.Find("HealthBar").gameObject;
			healthBarGreenTF = healthBarObj.transform.Find("HealthGreen");
			Healthbar hb = healthBarObj.GetComponent<Healthbar>();
			healthBarScaleCoef = hb.scaleCoef;
		}

		pentity = GetComponent<PlayerEntity>();
		if(pentity){
			armorCoef = pentity.armorCoef;
		}
	}

	void OnEnable(){
		healthBarObj.SetActive(false);
	}

	public void updateHealth(float _health){
		health = _health;

		if(health <= 0f){
			cShowHealth = 0f;
			healthBarObj.SetActive(false);
		}
		else{
			cShowHealth = 3.0f;
			healthBarObj.SetActive(true);
		}
	}

	void Update(){
		if(cShowHealth > 0f){
			// Health 100 gives a green bar length of 2. A bar 1000 units from the camera is
			// healthBarMinSize plus healthBarScaleCoef in size.
			float tmpHealth = health * 0.02f;
			healthBarGreenTF.localScale = new Vector3(0.25f, 0.25f, tmpHealth);

			float dis = Vector3.Distance(Camera.main.transform.position, tf.position) * 0.001f;
			float hbSize = healthBarMinSize + (dis * healthBarScaleCoef);

			Vector3 scale = new Vector3(hbSize , hbSize * 0.7f, hbSize);
			scale.z += (((1f / armorCoef) * 0.5f) );
			healthBarObj.transform.localScale = scale;

			healthBarObj.transform.position = tf.position + (Vector3.up * (10f + (hbSize * healthBarYPosCoef)));

			cShowHealth -= Time.deltaTime;
			if(cShowHealth <= 0f){
				cShowHealth = 0f;
				healthBarObj.SetActive(false);
			}
		}
	}
}
}
