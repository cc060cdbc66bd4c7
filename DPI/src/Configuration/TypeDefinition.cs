/*
 * Resolves the Type value into a runtime Type through TypeLoader on every access.
 */
using System;
using SOLRELIO.Util;
namespace SOLRELIO.Configuration
{
	[Serializable()]
	public class TypeDefinition : ElementDefinition
	{
		public Type ObjectType
		{
			get
			{
				return TypeLoader.LoadType(this.Type);
			}
		}
	}
}
