// Stands in for the VolumetricLight package's component on a Light (nothing is rendered; scripts only
// switch it on and off).
using UnityEngine;

public class VolumetricLight : MonoBehaviour { }
