using System;
using System.Linq.Expressions;

namespace Extreme.SPFramework
{
    /// <summary>
    /// HELPER TO GET PROPERTY NAME STRING
    /// </summary>
    public class PropertyName
    {
        /// <summary>
        /// Returns the name of the property for the given <paramref name="expression" />
        /// </summary>
        public static string For<T>(Expression<Func<T, object>> expression)
        {
            // Works with boxed value-type properties because the Convert node is unwrapped in
            // GetMemberName.
            return GetMemberName(expression.Body);
        }


        /// <summary>
        /// Returns the name of the property for the given <paramref name="expression" />
        /// </summary>
        public static string For(Expression<Func<object>> expression)
        {
            return GetMemberName(expression.Body);
        }


        /// <summary>
        /// Builds a dotted path for nested access, e.g. x =&gt; x.Address.City gives
        /// "Address.City".
        /// </summary>
        private static string GetMemberName(Expression expression)
        {
            if (expression is MemberExpression)
            {
                MemberExpression memberExpression = (MemberExpression)expression;
                // Recursion stops at the parameter or closure object, so the lambda parameter name
                // is never part of the result.
                if (memberExpression.Expression.NodeType == ExpressionType.MemberAccess)
                {
                    return GetMemberName(memberExpression.Expression) + "." + memberExpression.Member.Name;
                }
                return memberExpression.Member.Name;
            }
            else if (expression is UnaryExpression)
            {
                UnaryExpression unaryExpression = (UnaryExpression)expression;
                // Only Convert is accepted, which appears when a value-type property is boxed to
                // object; other unary nodes such as Not are rejected.
                if (unaryExpression.NodeType != ExpressionType.Convert)
                    throw new Exception(String.Format("Cannot interpret member from {0}", expression));
                return GetMemberName(unaryExpression.Operand);
            }
            // Method calls, constants and indexers reach this point and are rejected.
            throw new Exception(String.Format("Could not determine member from {0}", expression));
        }
    }

}
