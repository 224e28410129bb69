/*
 * Marker attribute without data, allowed once on any element, not inherited.
 */
using System;

namespace RenneBex
{
	[ AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false) ]
	internal sealed class DoNotObfuscate : Attribute
	{
		public DoNotObfuscate()
		{
		}
	}
}
