/*
 * Declares the configuration element types for expressions, each deriving from
 * ExpressionDefinition, which itself derives from ElementDefinition. Most subclasses add no
 * members and are told apart only by their type. The few that carry data expose public properties
 * tagged with ConfigXMLField names. The comparison-style properties are declared on
 * ComparisionExpressionDefinition and reused by BitEqualExpressionDefinition and
 * OperandExpressionDefinition through inheritance.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;




namespace SOLRELIO.Definitions
{
    /// <summary>
    /// Common base for every expression type here; it adds nothing to ElementDefinition, but lets
    /// code hold any expression through one type.
    /// </summary>
    public class ExpressionDefinition : ElementDefinition
    {
        public ExpressionDefinition()
        {
        }

    }

    public class AbsExprDefinition: ExpressionDefinition
    {
        public AbsExprDefinition()
        {
        }
    }
    public class LessThanExprDefinition : ExpressionDefinition
    {
        public LessThanExprDefinition()
        {
        }
    }
    
    /// <summary>
    /// Carries the register name plus integer index, length and number fields. PreCondition is
    /// typed object, so any value may be stored and callers must check its runtime type. Integer
    /// properties are 0 when not set.
    /// </summary>
    public class ComparisionExpressionDefinition: ExpressionDefinition
    {
        [ConfigXMLField("register")]
        public string Register { get; set; }

        [ConfigXMLField("preCondition")]
        public object PreCondition { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("number")]
        public int Number { get; set; }


    

        public ComparisionExpressionDefinition()
        {

        }
    }
    /// <summary>
    /// Holds the same register, index, length and number fields as ComparisionExpressionDefinition
    /// but declares them itself rather than inheriting them, so it is not a
    /// ComparisionExpressionDefinition. Status takes the place of PreCondition.
    /// </summary>
    public class VariableReadStatusExpressionDefinition : ExpressionDefinition
    {
        [ConfigXMLField("register")]
        public string Register { get; set; }

        [ConfigXMLField("status")]
        public object Status { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("number")]
        public int Number { get; set; }




        public VariableReadStatusExpressionDefinition()
        {

        }
    }
    /// <summary>
    /// Adds a bit position to the inherited comparison fields; like the other integers it is 0 when
    /// not set.
    /// </summary>
    public class BitEqualExpressionDefinition : ComparisionExpressionDefinition
    {
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }
        public BitEqualExpressionDefinition()
        {

        }
    }
    public class OrExprDefinition : ExpressionDefinition
    {
        public OrExprDefinition()
        {
        }
    }
    public class AndExprDefinition : ExpressionDefinition
    {
        public AndExprDefinition()
        {
        }
    }
    public class NotExprDefinition : ExpressionDefinition
    {
        public NotExprDefinition()
        {
        }
    }
    public class GreaterThanExprDefinition : ExpressionDefinition
    {
        public GreaterThanExprDefinition()
        {
        }
    }

    public class ConditionalExpressionDefinition: ExpressionDefinition
    {
        public ConditionalExpressionDefinition()
        { 
        }
    }

    public class TestExpressionDefinition : ExpressionDefinition
    {
        public TestExpressionDefinition()
        { 
        }
    }
    public class TrueExpresionDefinition : ExpressionDefinition
    {
        public TrueExpresionDefinition()
        {
        }
    }
    public class FalseExpressionDefinition : ExpressionDefinition
    {
        public FalseExpressionDefinition()
        {
        }
    }
    public class GreaterThanorEqualtoExprDefinition : ExpressionDefinition
    {
        public GreaterThanorEqualtoExprDefinition()
        {
        }
    }
    public class AddExprDefinition : ExpressionDefinition
    {
        public AddExprDefinition() { 
        }
    }

    public class SubtractExprDefinition : ExpressionDefinition
    {
        public SubtractExprDefinition()
        {
        }
    }

    public class MultiplyExprDefinition : ExpressionDefinition
    {
        public MultiplyExprDefinition()
        {
        }
    }
    public class DivideExprDefinition : ExpressionDefinition
    {
        public DivideExprDefinition()
        {
        }
    }
    /// <summary>
    /// Holds a literal value as object, so its runtime type depends on what was assigned.
    /// </summary>
    public class ConstantExprDefinition : ExpressionDefinition
    {
        [ConfigXMLField("constantValue")]
        public object ConstantValue { get; set; }

        public ConstantExprDefinition()
        {
        }
    }
    
    /// <summary>
    /// Adds no members; it inherits every comparison field, so code that handles
    /// ComparisionExpressionDefinition also accepts it.
    /// </summary>
    public class OperandExpressionDefinition: ComparisionExpressionDefinition
    {
        public OperandExpressionDefinition()
        {

        }
    }
}
