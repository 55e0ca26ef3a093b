/*
 * Marks a class with a scene name and a preferred screen orientation. The attribute can be applied
 * only to classes, and the orientation defaults to Portrait when it is left out.
 */
using System;
using UnityEngine;

//-------------------------------------------------------------------------
// Name   : SceneAttribute
// Purpose: A special attribute that modifies how the scene manager loads/unloads a scene.
// Used by adding the attribute to a class that implements SceneBase.
//-------------------------------------------------------------------------
[AttributeUsage(AttributeTargets.Class)]
public class SceneAttribute : System.Attribute
{
	public string name;
	public ScreenOrientation orientation;
	
	/// <summary>
	/// Because inOrientation is optional, the attribute can be written with just a name.
	/// </summary>
	public SceneAttribute(string inName, ScreenOrientation inOrientation = ScreenOrientation.Portrait)
	{
		name = inName;
		orientation = inOrientation;
	} 
};
