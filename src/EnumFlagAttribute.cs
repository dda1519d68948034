/*
 * A property attribute that can carry an optional name in enumName.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute {	
	public string enumName;
	
	public EnumFlagAttribute() { }
	
	public EnumFlagAttribute(string name) {
		enumName = name;
	}
}
