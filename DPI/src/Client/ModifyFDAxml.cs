/*
 * Adjusts a widget's variable and enumeration configuration to match register mapping parameters.
 * FindAllFDAElements must run first: it rebuilds two shared static lists, one of variables whose
 * names start with "VA_" and one of enumerations whose names contain "_Enumeration".
 * ModifyFDAVariableAttribute then copies data type, default, format and unit from each parameter
 * onto variables of the same name. For permitted enum variables it also trims or extends the
 * linked enumeration so that its numeric items cover the parameter's min to max range.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.RTSACP.XML;
using System;
using System.Collections.Generic;
using SOLRELIO.Core;
using System.Linq;

namespace SOLRELIO.Client
{
	static class ModifyFDAxml
	{

		/// <summary>
		/// Compared against each parameter's read and write user levels, so it must be set before
		/// ModifyFDAVariableAttribute runs; being static, it is shared by all callers.
		/// </summary>
		public static int CurrentUserLevel;
		#region Declaration

		/// <summary>
		/// Filled by FindAllFDAElements and read by the later calls; stays null until that method
		/// runs with a non-null widget.
		/// </summary>
		private static List<IConfigurationElement> _FDAVariableElementList;
		private static List<IConfigurationElement> _FDAEnumerationElementList;

		private const string _EnumVariable = "EnumVariable";

		private const string _VARIABLESECTION = "variableSection";
		private const string _ENUMERATIONSECTION = "enumerationSection";
		private const string _VA = "VA_";
		private const string _ENUMERATION = "_Enumeration";
		#endregion

		#region Methods


		public static void FindAllFDAElements(IConfigurationElement widgetElement)
		{
			// On null input the lists from an earlier call stay in place.
			if (widgetElement != null)
			{
				_FDAVariableElementList = new List<IConfigurationElement>();
				_FDAEnumerationElementList = new List<IConfigurationElement>();

				foreach (IConfigurationElement child in widgetElement.Children)
				{
					if (child.Name.Equals(_VARIABLESECTION))
					{
						AddVariablesToList(child);
					}
					else if (child.Name.Equals(_ENUMERATIONSECTION))
					{
						AddEnumerationToList(child);
					}
				}
			}
		}

		/// <summary>
		/// Recurses through every depth of the variable section, so nested VA_ elements are
		/// collected too; the list must already exist, which only FindAllFDAElements ensures.
		/// </summary>
		public static void AddVariablesToList(IConfigurationElement VariableSection)
		{
			foreach (IConfigurationElement child in VariableSection.Children)
			{
				if (child.Name != null && child.Name.StartsWith(_VA))
				{
					_FDAVariableElementList.Add(child);
				}

				if (child.Children.Count > 0)
				{
					AddVariablesToList(child);
				}
			}
		}

		private static void AddEnumerationToList(IConfigurationElement EnumSection)
		{
			foreach (IConfigurationElement child in EnumSection.Children)
			{
				if (child.Name != null && child.Name.Contains(_ENUMERATION))
				{
					_FDAEnumerationElementList.Add(child);
				}
			}
		}

		public static void ModifyFDAVariableAttribute(RegisterMappingParameter[] ParameterArray)
		{
			if (_FDAVariableElementList != null && _FDAVariableElementList.Count() > 0)
			{
				foreach (RegisterMappingParameter parameter in ParameterArray)
				{
					// Matching is by exact name, so every variable with that name receives the
					// same parameter's values.
					List<IConfigurationElement> foundElements = _FDAVariableElementList.Where(x => x.Name.Equals(parameter.Name)).ToList();
					foreach (ConfigurationElement configElement in foundElements)
					{
						try
						{
							SOLRELIO.Common.VariableDefinition FDAVariableInfo = configElement as ElementDefinition as VariableDefinition;
							if (FDAVariableInfo != null)
							{
								if (!string.IsNullOrEmpty(parameter.DataType))
								{
									FDAVariableInfo.DataType = parameter.DataType;
								}
								//incase FDAVariabledata Type is KKSNUMBER, then FDAMinvalue will be -32768 and FDAMAxvalue will be 32767
								//configuration files should be retained as it is in this case
								if (!string.IsNullOrEmpty(parameter.DataType) && parameter.DataType.Equals("KKSNumber"))
								{
									continue;
								}

								// The parameter's minimum becomes the variable's default value;
								// FormatString and Formatter below are copied even when null,
								// while DataType and Unit only replace the existing values when
								// non-empty.
								if (parameter.MinValue != null)
								{
									FDAVariableInfo.DefaultValue = Convert.ToString(parameter.MinValue);
								}
								FDAVariableInfo.FormatString = parameter.FormatString;
								FDAVariableInfo.Formatter = parameter.Formatter;
								if (!string.IsNullOrEmpty(parameter.Unit))
								{
									FDAVariableInfo.Unit = parameter.Unit;
								}

								// Enumeration items are adjusted only for EnumVariable types when
								// both user levels are non-zero and reached by CurrentUserLevel,
								// and the range is ordered and not the full -32768..32767 bounds.
								if (FDAVariableInfo.TypeOf.Equals(_EnumVariable) && parameter.ReadUserLevel != 0 && CurrentUserLevel >= parameter.ReadUserLevel
									&& parameter.WriteUserLevel != 0 && CurrentUserLevel >= parameter.WriteUserLevel
									&& Convert.ToInt32(parameter.MinValue) <= Convert.ToInt32(parameter.MaxValue) && Convert.ToInt32(parameter.MinValue) != -32768 && Convert.ToInt32(parameter.MaxValue) != 32767)
								{
									AddOrRemoveEnumerationItem(configElement, Convert.ToInt32(parameter.MinValue), Convert.ToInt32(parameter.MaxValue));
								}
							}
						}
						catch (Exception)
						{

						}
					}
				}
			}
		}


		private static void AddOrRemoveEnumerationItem(ConfigurationElement enumerationElement, int minValue, int maxValue)
		{
			string EnumName = (((enumerationElement as ElementDefinition) as VariableDefinition).Enum);
			// Looks up the enumeration named by the variable's Enum attribute; if none is found or
			// it has no items, nothing is changed.
			IConfigurationElement contectEnumeration = _FDAEnumerationElementList.Where(x => x.Name.Equals(EnumName)).FirstOrDefault();

			if (contectEnumeration != null && contectEnumeration.Children != null && contectEnumeration.Children.Count > 0)
			{
				// The first value starts just above max and the last from 0. Example: values
				// 2..5 give first 2 and last 5.
				int EnumerationFirstValue = maxValue + 1;
				int EnumerationLastValue = 0;

				foreach (ConfigurationElement enumItemConfigElement in contectEnumeration.Children)
				{
					int value = 0;
					string strValue = ((enumItemConfigElement as ElementDefinition) as EnumItemDefinition).Value;
					// Items whose value is not an integer are neither removed nor counted.
					if (Int32.TryParse(strValue, out value))
					{
						if (value < minValue || value > maxValue)
						{
							// Items outside [min, max] are removed and do not affect the first
							// and last values below.
							contectEnumeration.RemoveElement(enumItemConfigElement);
							continue;
						}

						if (EnumerationFirstValue > value)
						{
							EnumerationFirstValue = value;
						}
						if (EnumerationLastValue < value)
						{
							EnumerationLastValue = value;
						}
					}
				}

				// Example: min 0, max 5 and items 2 and 3 give first 2 and last 3, so 0 and 1 are
				// added here and 4 and 5 below.
				if (minValue < EnumerationFirstValue)
				{
					for (int i = minValue; i < EnumerationFirstValue; i++)
					{
						AddEnumItemToEnumerationList(contectEnumeration, i.ToString(), i.ToString(), i.ToString());
					}
				}

				// First stays at max + 1 only when no item fell in range; then the loop above has
				// already added min..max, and this check stops a second pass.
				if (maxValue > EnumerationLastValue && EnumerationFirstValue <= maxValue)
				{
					for (int i = EnumerationLastValue + 1; i <= maxValue; i++)
					{
						AddEnumItemToEnumerationList(contectEnumeration, i.ToString(), i.ToString(), i.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Value, name and label all get the same number text, such as "4".
		/// </summary>
		private static void AddEnumItemToEnumerationList(IConfigurationElement parentEnumeration, string enumValue, string enumName, string enumLabel)
		{
			EnumItemDefinition newEnumElement = new EnumItemDefinition();
			newEnumElement.Value = enumValue;
			newEnumElement.Name = enumName;
			newEnumElement.Label = enumLabel;
			parentEnumeration.AddElement(newEnumElement);
		}

		#endregion
	}
}
