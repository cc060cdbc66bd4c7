using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Decorator used to decorate serializable fields of the configuration objects so that we can serialize them to the configuration format.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ConfigXMLFieldAttribute: Attribute
	{
		private string _Name;
    
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}

		/// <summary>
		/// The name given here is the element name the property takes in the configuration format,
		/// so renaming it changes what existing files map to.
		/// </summary>
		public ConfigXMLFieldAttribute(string name)
		{
			_Name = name;
		}
	}
}
