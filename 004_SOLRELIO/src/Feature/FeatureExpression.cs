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
            string[] operations = expression.PrefixArray;

            // Each feature is checked through a call to the manager when the compiled lambda runs,
            // not while the tree is built.
            System.Linq.Expressions.Expression<Func<string, bool>> funcEnable = name => this.IsFeatureEnabled(name);

            Stack<string> operators = new Stack<string>();
            Stack<System.Linq.Expressions.Expression> features = new Stack<System.Linq.Expressions.Expression>();
            foreach (string operation in operations)
            {
                switch (operation)
                {
                    case "And":
                    case "Or":
                    case "Not":
                        operators.Push(operation);
                        break;

                    default:
                        // A Not directly before a feature name is applied to that name at once.
                        // Any other Not stays on the stack to be applied later.
                        if (operators.Count > 0 && operators.Peek().Equals("Not"))
                        {
                            operators.Pop();
                            var featureExpression = System.Linq.Expressions.Expression.Invoke(funcEnable, System.Linq.Expressions.Expression.Constant(operation));
                            var notExpression = System.Linq.Expressions.Expression.Not(featureExpression);
                            features.Push(notExpression);
                        }
                        else
                        {
                            var featureExpression = System.Linq.Expressions.Expression.Invoke(funcEnable, System.Linq.Expressions.Expression.Constant(operation));
                            features.Push(featureExpression);
                        }

                        break;
                }
            }

            // Pops the remaining operators in reverse order of their arrival, combining the top
            // two operands each time. Too few operands makes Pop throw.
            while (operators.Count != 0)
            {
                string operation = operators.Pop();
                switch (operation)
                {
                    case "And":
                        var right = features.Pop();
                        var left = features.Pop();
                        // AndAlso and OrElse short-circuit, so some features may never be queried.
                        var andExpression = System.Linq.Expressions.Expression.AndAlso(left, right);
                        features.Push(andExpression);
                        break;

                    case "Or":
                        right = features.Pop();
                        left = features.Pop();
                        var orExpression = System.Linq.Expressions.Expression.OrElse(left, right);
                        features.Push(orExpression);
                        break;

                    case "Not":
                        var operand = features.Pop();
                        var oneExpression = System.Linq.Expressions.Expression.Not(operand);
                        features.Push(oneExpression);
                        break;
                }
            }

            System.Linq.Expressions.Expression binaryExpression = features.Pop();
            var lambda = System.Linq.Expressions.Expression.Lambda<Func<bool>>(binaryExpression);
            // A new delegate is compiled on each evaluation.
            var func = lambda.Compile();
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
