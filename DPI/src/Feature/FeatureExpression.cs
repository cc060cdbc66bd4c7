using SOLRELIO.Client;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// The feature expression evalutaes the Boolean expression of the feature and check whether the feature is enabled.
    /// </summary>
    public class FeatureExpression : IExpression
    {
        /// <summary>
        /// Feature manager which hold all the feature state.
        /// </summary>
        private IFeatureManager _FeatureManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureExpression"/> class.
        /// </summary>
        /// <param name="featureManager">Feature manager which hold all the feature state.</param>
        public FeatureExpression(IFeatureManager featureManager)
        {
            // Not checked for null. The manager is first used when an expression is evaluated.
            this._FeatureManager = featureManager;
        }

        /// <summary>
        /// Check whether the specified feature is enabled.
        /// </summary>
        /// <param name="name">The feature name.</param>
        /// <returns>True mean enabled, otherwise disabled.</returns>
        private bool IsFeatureEnabled(string name)
        {
            return this._FeatureManager.IsFeatureEnabled(name);
        }

        /// <summary>
        /// Resolves the feature expression and return the value.
        /// </summary>
        /// <param name="expressionString">Feature name as Boolean expression</param>
        /// <returns>True means enabled, otherwise disabled.</returns>
        private bool Resolve(string expressionString)
        {
            Guard.StringNotNullOrEmpty(expressionString, "expressionString");
            // The expression is parsed again on every call, and nothing is cached.
            ExpressionParser expression = new ExpressionParser(expressionString);
            // The array is reversed in place below. It belongs to this parser alone, so nothing
            // else sees the change.
            string[] operations = expression.PrefixArray;

            // Each feature is checked through a call to the manager when the compiled lambda runs,
            // not while the tree is built.
            System.Linq.Expressions.Expression<Func<string, bool>> funcEnable = name => this.IsFeatureEnabled(name);

            Stack<System.Linq.Expressions.Expression> features = new Stack<System.Linq.Expressions.Expression>();
            // The prefix array is read from its end, so each operator finds its left operand on
            // top of the stack and its right operand below it.
            Array.Reverse(operations);
            foreach (string operation in operations)
            {
                switch (operation)
                {
                    case "And":
                        // Stack.Pop throws InvalidOperationException when an operator lacks
                        // operands, as with "A And".
                        var andLeft = features.Pop();
                        // AndAlso short-circuits: for "A And B" with A disabled, the manager is
                        // never asked about B.
                        features.Push(System.Linq.Expressions.Expression.AndAlso(andLeft, features.Pop()));
                        break;

                    case "Or":
                        var orLeft = features.Pop();
                        // OrElse likewise skips the right operand once the left one is true.
                        features.Push(System.Linq.Expressions.Expression.OrElse(orLeft, features.Pop()));
                        break;

                    case "Not":
                        features.Push(System.Linq.Expressions.Expression.Not(features.Pop()));
                        break;

                    default:
                        // The name goes in as a constant, so the manager receives exactly the
                        // token text.
                        var featureExpression = System.Linq.Expressions.Expression.Invoke(funcEnable, System.Linq.Expressions.Expression.Constant(operation));
                        features.Push(featureExpression);
                        break;
                }
            }

            // An expression with no features, such as "( )", leaves the stack empty, and Pop
            // throws.
            System.Linq.Expressions.Expression binaryExpression = features.Pop();
            var lambda = System.Linq.Expressions.Expression.Lambda<Func<bool>>(binaryExpression);
            // A new delegate is compiled on each evaluation.
            var func = lambda.Compile();
            // Features are queried now, left to right, as far as the short-circuiting reaches
            // them.
            bool isEnabled = func();

            return isEnabled;
        }

        /// <summary>
        /// Evaluates the feature expression and check whether all the features are enabled.
        /// </summary>
        /// <param name="expression">The Boolean expression</param>
        /// <returns>True means enabled, otherwise disabled.</returns>
        public bool Evaluate(string expression)
        {
            return Resolve(expression);
        }
    }
}
