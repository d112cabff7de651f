/*
 * Holds an inspector reference to a cover panel game object for this component.
 */
using UnityEngine;



public class IdnetCowDefender : MonoBehaviour{

	public GameObject panelCover;


}
