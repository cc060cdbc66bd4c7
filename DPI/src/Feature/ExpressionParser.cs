using System;
using System.Collections.Generic;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// The expression parser will parse the expression in the prefix format. 
    /// The source expression will be in the infix format.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// The Boolean string expression to resolve.
        /// </summary>
        private string _expression;

        /// <summary>
        /// Prefix array of the Boolean string expression
        /// </summary>
        protected string[] _PrefixArray;
        /// <summary>
        /// Prefix array of the Boolean string expression
        /// </summary>
        public string[] PrefixArray
        {
            // Null until Parse runs, so it stays null after the parameterless constructor.
            get
            {
                return this._PrefixArray;
            }
        }

        /// <summary>
        /// The feature list required for expression
        /// </summary>
        private List<string> _FeatureList;
        /// <summary>
        /// The list of features used to evaluate the given Boolean string expression
        /// </summary>
        public List<string> FeatureList
        {
            // Same rule: null until Parse has run.
            get
            {
                return this._FeatureList;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionParser"/> class.
        /// </summary>
        public ExpressionParser()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionParser"/> class.
        /// </summary>
        /// <param name="expression">The Boolean string expression.</param>
        public ExpressionParser(string expression)
        {
            // The expression must not be null, since Parse calls Replace on it.
            this._expression = expression;
            this.Parse();
        }

        #region - Public
        /// <summary>
        /// Parses the expression.
        /// </summary>
        internal void Parse()
        {
            // Rebuilt on every Parse. Names are listed right to left and duplicates are kept: "A
            // And B" gives "B", "A", and "A Or A" lists "A" twice.
            this._FeatureList = new List<string>();

            // Padding the parentheses with spaces lets the split on spaces separate them from
            // feature names. "(A And B)" becomes "(", "A", "And", "B", ")".
            this._expression = this._expression.Replace("(", " ( ");
            this._expression = this._expression.Replace(")", " ) ");

            #region Boolean Operator Reference
            // --------------------------------------
            // The Precedence Order Is: NOT, AND, OR
            // --------------------------------------
            #endregion

            string[] infixExprString = this._expression.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The tokens are scanned right to left, with ")" acting as the opener, and the output
            // is reversed at the end. This produces prefix order.
            Array.Reverse(infixExprString);

            // Holds operators and the ")" markers that open groups during the right-to-left scan.
            Stack<string> myStk = new Stack<string>();
            
            List<string> outputList = new List<string>();

            foreach (string s in infixExprString)
            {
                switch (s)
                {
                    /*
                     * If the token is an operator of higher precedence than those in the Stack OR the Stack is empty push it to the top, and continue... 
                     * If the token is a right parenthesis push it to the top, and continue... 
                     * If the token is a left parenthesis then Pop() the Stack and send output until we reach a right parenthesis. Then Pop() the right parenthesis off the Stack, and continue...
                     * If the token is an operator of equal precedence as the token on the top of the Stack then Pop() the Stack and send it to the output, then push the token on the top of the Stack, and continue...
                     */
                    case "(":
                        // Pops into the output until the matching ")" is found. If no ")" is
                        // found, the loop stops once the stack is empty.
                        bool sw = false;

                        while (sw == false)
                        {
                            // this walks the stack and adds the values to the output list
                            if (myStk.Count > 0)
                            {
                                string temp = myStk.Pop();

                                // if its ) then stop, the matching parenthesis has been reached
                                if (temp.Equals(")"))
                                {
                                    // This break leaves only the while loop. The ")" is dropped,
                                    // so parentheses never reach the output.
                                    break;
                                }

                                outputList.Add(temp);
                            }

                            if (sw == true)
                            {
                                break;
                            }

                            if (myStk.Count <= 0)
                            {
                                break;
                            }
                        }

                        break;

                    // Seen first in the reversed scan, so it marks the start of a group.
                    case ")":
                        myStk.Push(s);
                        break;

                    // Operator names are matched with exact case. "and" or "AND" would be treated
                    // as feature names.
                    case "And":
                        // if the top of the stack contains "not" then dont wait
                        if (myStk.Count > 0 && myStk.Peek().Equals("Not"))
                        {
                            // Only the one Not on top is moved out. "A And Not B" gives the prefix
                            // "And", "A", "Not", "B".
                            string temp = myStk.Pop();
                            outputList.Add(temp);
                        }
                        myStk.Push(s);
                        break;

                    
                    // "A And B Or C" gives "Or", "And", "A", "B", "C", so And binds tighter than
                    // Or.
                    case "Or":
                        // if the top of the stack contains "and" or "not" then dont wait
                        if (myStk.Count > 0)
                        {
                            // The whole run of higher-precedence operators on top of the stack is
                            // popped.
                            while (myStk.Count > 0 && (myStk.Peek().Equals("And") || myStk.Peek().Equals("Not")))
                            {
                                string temp = myStk.Pop();
                                outputList.Add(temp);
                            }
                        }
                        myStk.Push(s);
                        break;

                    // Not is pushed without popping anything, since nothing outranks it.
                    case "Not":
                        myStk.Push(s);
                        break;

                    default:
                        // not an operator so lets just spit out the output
                        this._FeatureList.Add(s);
                        outputList.Add(s);
                        break;
                }
            }
            // I still need to save anything still on the stack
            while (myStk.Count != 0)
            {
                // Any ")" left by unbalanced input ends up in the output like a feature name.
                string s = myStk.Pop();
                outputList.Add(s);
            }
            
            this._PrefixArray = outputList.ToArray();
            // Reversing the right-to-left output gives prefix order. "A And B" becomes "And", "A",
            // "B".
            Array.Reverse(this._PrefixArray);
        }
        #endregion
    }
}
