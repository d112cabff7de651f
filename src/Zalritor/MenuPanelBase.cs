/*
 * Base for menu panels, giving subclasses an overridable Init that does nothing by default.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor{
public class MenuPanelBase : MonoBehaviour {
	
	
	virtual public void Init(){
		
	}
}
}
