/*
 * Checks Microsoft.ExpressionHandling.ExpressionVisitor. Rewriter exposes Visit, and OneToTwo
 * swaps every constant 1 for 2. The lambda mixes anonymous-type construction, list and array
 * initialisers, a conditional, and unary and binary operators, so the rewrite reaches each of
 * these kinds. Unchanged trees must come back as the same instance, and a Block node must throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xunit;

namespace Obrotro.GroupPolicy.Utilities.Tests
{
    public class ExpressionVisitorTests
    {
        private class Rewriter : Microsoft.ExpressionHandling.ExpressionVisitor
        {
            public Expression Rewrite(Expression exp)
            {
                return Visit(exp);
            }
        }

        private class OneToTwo : Rewriter
        {
            protected override Expression VisitConstant(ConstantExpression c)
            {
                // 1.Equals(object) is true only for a boxed int equal to 1, so constants of other
                // types or values are returned unchanged.
                return 1.Equals(c.Value) ? Expression.Constant(2) : c;
            }
        }

        private static readonly Expression<Func<int, int>> Lambda = x =>
            new { A = x, B = 1 }.B + new List<int> {x, 1}.Sum() + new[] {1, x}[0] + (x > 0 ? 1 : 0) + (-x * 1);

        [Fact]
        public void RewritesChangedNodes()
        {
            var rewritten = (Expression<Func<int, int>>) new OneToTwo().Rewrite(Lambda);

            Assert.Equal(4, Lambda.Compile()(5));
            // At x = 5 the original gives 1 + 6 + 1 + 1 - 5 = 4. After the rewrite it gives 2 + 7
            // + 2 + 2 - 10 = 3, because the 0 in the conditional and the comparison stays as it
            // is.
            Assert.Equal(3, rewritten.Compile()(5));
        }

        [Fact]
        public void ReturnsTheSameInstanceWhenNothingChanges()
        {
            Assert.Same(Lambda, new Rewriter().Rewrite(Lambda));
        }

        [Fact]
        public void UnlistedNodeKindThrows()
        {
            Assert.Throws<ArgumentException>(() => new Rewriter().Rewrite(Expression.Block(Expression.Constant(1))));
        }
    }
}
