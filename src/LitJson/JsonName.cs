/*
 * Attribute, allowed only on fields, that stores a given string unchanged.
 */
using System;

namespace LitJson
{
	[AttributeUsage (AttributeTargets.Field)]
	public class JsonName : Attribute
	{
		public JsonName (string name)
		{
			this.Name = name;
		}

		/// <summary>
		/// Settable only by this class and subclasses.
		/// </summary>
		public string Name { get; protected set; }
	}
}
