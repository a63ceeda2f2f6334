/*
 * An empty marker attribute, allowed once per field or property and inherited by subclasses; it
 * carries no data.
 */
using UnityEngine;
using Chronos;
using System;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class GlobalClockAttribute : PropertyAttribute
{
    public GlobalClockAttribute(){}
}
