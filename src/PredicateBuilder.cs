/*
 * Builds expression-tree predicates that can be chained at runtime. True and False seed a chain,
 * and And and Or join two predicates with short-circuiting AndAlso or OrElse.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace VELTADEX.UTL
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() => (f) => true;
        public static Expression<Func<T, bool>> False<T>() => (f) => false;
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            // The second predicate is invoked with the first one's parameter, so the combined
            // lambda keeps expr1's parameter and both bodies see the same argument.
            InvocationExpression invocationExpression = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invocationExpression), expr1.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                        Expression<Func<T, bool>> expr2)
        {
            InvocationExpression invocationExpression = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invocationExpression), expr1.Parameters);
        }
    }
}
