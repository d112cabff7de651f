/*
 * Wraps one GUIStyle in a component so it can be loaded as an asset by name.
 */
using UnityEngine;

public class SingleGUIStyle : MonoBehaviour
{
	public GUIStyle style;
	
}
