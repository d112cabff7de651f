/*
 * Declares a marker attribute that can only go on properties, plus an empty MonoBehaviour
 * subclass.
 */
using UnityEngine;
using System;
 
[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute 
{
    
}
 
public class ExposableMonobehaviour : MonoBehaviour
{
}
