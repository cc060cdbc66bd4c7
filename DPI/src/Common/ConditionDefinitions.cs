/*
 * Declares serializable condition and comparison-expression definitions whose properties are bound
 * to ConfigXMLField names. EnumEqualExprDefinition inherits the comparison fields unchanged.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class ConditionDefinition : ElementDefinition
    {
        [ConfigXMLField("variableName")]
        public string variableName { get; set; }

        public ConditionDefinition()
        {
        }
    }

    [Serializable]
    public class ComparisonExpressionDefinition : SOLRELIO.Definitions.ExpressionDefinition
    {

        /// <summary>
        /// Typed as object, so any assigned value is stored without conversion or type check.
        /// </summary>
        [ConfigXMLField("preCondition")]
        public object PreCondition { get; set; }
        [ConfigXMLField("varName")]
        public string VarName { get; set; }
        [ConfigXMLField("dependsOn")]
        public string DependsOn { get; set; }
    }

    [Serializable]
    public class EnumEqualExprDefinition : ComparisonExpressionDefinition
    {

    }
}
