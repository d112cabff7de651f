// Stands in for Unity's Standard Assets: the Characters.ThirdPerson namespace, which src only imports;
// its ThirdPersonCharacter component holds nothing here.
using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
	public class ThirdPersonCharacter : MonoBehaviour { }
}
