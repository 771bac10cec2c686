/*
 * Gets the name of an instance property from a lambda such as () => Name, and throws for anything
 * else. The public generic method checks for null and passes the lambda to the internal routine,
 * which rejects bodies that are not member access, members that are not properties, and static
 * properties.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace PECore
{
    public static class PropertySupportHelper
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException();
            }
            return ExtractPropertyNameFromLambda(propertyExpression);             
        }

        internal static string ExtractPropertyNameFromLambda(LambdaExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException();
            }

            // Bodies such as method calls or conversions are not MemberExpression and end in
            // ArgumentException.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException();
            }

            // Field access passes the previous check but fails here, because fields are not
            // PropertyInfo.
            var property = memberExpression.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException();
            }

            // Static properties are rejected. Only the getter is inspected.
            if (property.GetMethod.IsStatic)
            {
                throw new ArgumentException();
            }

            return memberExpression.Member.Name;
        }
    }
}
