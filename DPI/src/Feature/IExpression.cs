/*
 * Evaluates an expression given as a string to a bool.
 */
namespace SOLRELIO.Feature
{
    public interface IExpression
    {
        bool Evaluate(string expression);
    }
}
