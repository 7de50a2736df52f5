/*
 * Declares an empty ScriptableObject type with no fields or methods.
 */
using UnityEngine;

namespace ValnoNor.XML
{
	using Base;
	using Data;
	using Utils;

	public class SB_XMLLoader : ScriptableObject 
	{
		
	}
}
