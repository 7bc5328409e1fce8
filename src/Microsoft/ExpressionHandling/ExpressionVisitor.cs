/*
 * Walks a LINQ expression tree and rebuilds only the parts that an overriding visitor changes.
 * Visit switches on the node type, casts to the matching node class and hands the node to its
 * Visit* method. Each of those methods visits the node's children and compares each result by
 * reference with the original child. It builds a new node through the Expression factory methods
 * only when a child differs, and otherwise returns the node it was given. A changed leaf therefore
 * yields a new parent, then a new grandparent, up to the root, so a caller can tell whether
 * anything changed by comparing the returned root with the one passed in. The list helpers follow
 * the same rule for argument, binding and initializer lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq.Expressions;

namespace Microsoft.ExpressionHandling
{
    /// <summary>
    /// An override that does not call the base Visit* method stops the descent into that node's
    /// children.
    /// </summary>
    public abstract class ExpressionVisitor
    {
        protected ExpressionVisitor()
        {}

        /// <summary>
        /// A null input comes back as null, so callers can pass optional children, such as a binary
        /// node's Conversion or the Object of a static method call, without checking. Visit itself
        /// is not virtual; subclasses change behaviour through the per-kind methods.
        /// </summary>
        protected Expression Visit(Expression exp)
        {
            if (exp == null)
                return exp;
            switch (exp.NodeType)
            {
                case ExpressionType.ArrayLength:
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked:
                case ExpressionType.Not:
                case ExpressionType.Quote:
                case ExpressionType.TypeAs:
                    return VisitUnary((UnaryExpression) exp);
                case ExpressionType.Add:
                case ExpressionType.AddChecked:
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                case ExpressionType.ArrayIndex:
                case ExpressionType.Coalesce:
                case ExpressionType.Divide:
                case ExpressionType.Equal:
                case ExpressionType.ExclusiveOr:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                case ExpressionType.LeftShift:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.Modulo:
                case ExpressionType.Multiply:
                case ExpressionType.MultiplyChecked:
                case ExpressionType.NotEqual:
                case ExpressionType.Or:
                case ExpressionType.OrElse:
                case ExpressionType.RightShift:
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked:
                    return VisitBinary((BinaryExpression) exp);
                // TypeIs is a TypeBinaryExpression rather than a BinaryExpression, so it has its
                // own handler even though it has two operands.
                case ExpressionType.TypeIs:
                    return VisitTypeIs((TypeBinaryExpression) exp);
                case ExpressionType.Conditional:
                    return VisitConditional((ConditionalExpression) exp);
                case ExpressionType.Constant:
                    return VisitConstant((ConstantExpression) exp);
                case ExpressionType.Parameter:
                    return VisitParameter((ParameterExpression) exp);
                case ExpressionType.MemberAccess:
                    return VisitMemberAccess((MemberExpression) exp);
                case ExpressionType.Call:
                    return VisitMethodCall((MethodCallExpression) exp);
                case ExpressionType.Lambda:
                    return VisitLambda((LambdaExpression) exp);
                case ExpressionType.New:
                    return VisitNew((NewExpression) exp);
                // Both array kinds go to one handler, which reads the node type again to pick the
                // matching factory when it rebuilds.
                case ExpressionType.NewArrayInit:
                case ExpressionType.NewArrayBounds:
                    return VisitNewArray((NewArrayExpression) exp);
                case ExpressionType.Invoke:
                    return VisitInvocation((InvocationExpression) exp);
                case ExpressionType.MemberInit:
                    return VisitMemberInit((MemberInitExpression) exp);
                case ExpressionType.ListInit:
                    return VisitListInit((ListInitExpression) exp);
                // Reached by any node type without a case, such as UnaryPlus or Power; the message
                // carries the enum name and is formatted for the current UI culture.
                default:
                    throw new ArgumentException(
                        string.Format(CultureInfo.CurrentUICulture, "Unhandled expression type: '{0}'",
                            exp.NodeType));
            }
        }

        /// <summary>
        /// Sends one binding from an object initializer to its handler by binding type; nested
        /// member bindings and list bindings come back here through VisitBindingList.
        /// </summary>
        protected virtual MemberBinding VisitBinding(MemberBinding binding)
        {
            switch (binding.BindingType)
            {
                case MemberBindingType.Assignment:
                    return VisitMemberAssignment((MemberAssignment) binding);
                case MemberBindingType.MemberBinding:
                    return VisitMemberMemberBinding((MemberMemberBinding) binding);
                case MemberBindingType.ListBinding:
                    return VisitMemberListBinding((MemberListBinding) binding);
                default:
                    throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture,
                        "Unhandled binding type '{0}'",
                        binding.BindingType));
            }
        }

        /// <summary>
        /// Visits the argument list of one Add call in a collection initializer and keeps the same
        /// AddMethod when it rebuilds.
        /// </summary>
        protected virtual ElementInit VisitElementInitializer(ElementInit initializer)
        {
            ReadOnlyCollection<Expression> arguments = VisitExpressionList(initializer.Arguments);
            if (arguments != initializer.Arguments)
                return Expression.ElementInit(initializer.AddMethod, arguments);
            return initializer;
        }

        /// <summary>
        /// Passing u.Type and u.Method to MakeUnary keeps a conversion's target type and any
        /// user-defined operator method, so only the operand is replaced.
        /// </summary>
        protected virtual Expression VisitUnary(UnaryExpression u)
        {
            Expression operand = Visit(u.Operand);
            if (operand != u.Operand)
                return Expression.MakeUnary(u.NodeType, operand, u.Type, u.Method);
            return u;
        }

        /// <summary>
        /// Visits Left, then Right, then Conversion; Conversion is null on most binary nodes, and
        /// Visit hands that null back, so the third comparison is then false.
        /// </summary>
        protected virtual Expression VisitBinary(BinaryExpression b)
        {
            Expression left = Visit(b.Left);
            Expression right = Visit(b.Right);
            Expression conversion = Visit(b.Conversion);
            if ((left != b.Left) || (right != b.Right) ||
                (conversion != b.Conversion))
            {
                // MakeBinary takes no conversion lambda, so a Coalesce that had one is rebuilt
                // through the Coalesce overload to keep it; IsLiftedToNull and Method carry over
                // the original lifting and operator choice.
                if ((b.NodeType == ExpressionType.Coalesce) && (b.Conversion != null))
                    return Expression.Coalesce(left, right, conversion as LambdaExpression);
                return Expression.MakeBinary(b.NodeType, left, right, b.IsLiftedToNull, b.Method);
            }
            return b;
        }

        /// <summary>
        /// Only the tested expression is visited; TypeOperand is a Type, not an expression, and is
        /// copied as is.
        /// </summary>
        protected virtual Expression VisitTypeIs(TypeBinaryExpression b)
        {
            Expression expression = Visit(b.Expression);
            if (expression != b.Expression)
                return Expression.TypeIs(expression, b.TypeOperand);
            return b;
        }

        /// <summary>
        /// A leaf with no children, returned unchanged; an override can replace constant values
        /// here.
        /// </summary>
        protected virtual Expression VisitConstant(ConstantExpression c)
        {
            return c;
        }

        protected virtual Expression VisitConditional(ConditionalExpression c)
        {
            // All three parts are visited, even though evaluation would run only one branch,
            // because this is a rewrite of the tree and not an evaluation.
            Expression test = Visit(c.Test);
            Expression ifTrue = Visit(c.IfTrue);
            Expression ifFalse = Visit(c.IfFalse);
            if ((test != c.Test) || (ifTrue != c.IfTrue) ||
                (ifFalse != c.IfFalse))
                return Expression.Condition(test, ifTrue, ifFalse);
            return c;
        }

        /// <summary>
        /// VisitLambda keeps its Parameters list as is, so this method sees only the uses of a
        /// parameter inside bodies and never its declaration.
        /// </summary>
        protected virtual Expression VisitParameter(ParameterExpression p)
        {
            return p;
        }

        /// <summary>
        /// m.Expression is null for a static field or property, and Visit hands the null back, so a
        /// static member read is returned unchanged.
        /// </summary>
        protected virtual Expression VisitMemberAccess(MemberExpression m)
        {
            Expression expression = Visit(m.Expression);
            if (expression != m.Expression)
                return Expression.MakeMemberAccess(expression, m.Member);
            return m;
        }

        /// <summary>
        /// m.Object is null for a static method and stays null through Visit. Expression.Call
        /// accepts that null instance when it rebuilds a static call because an argument changed.
        /// </summary>
        protected virtual Expression VisitMethodCall(MethodCallExpression m)
        {
            Expression target = Visit(m.Object);
            IEnumerable<Expression> arguments = VisitExpressionList(m.Arguments);
            if ((target != m.Object) || (arguments != m.Arguments))
                return Expression.Call(target, m.Method, arguments);
            return m;
        }

        /// <summary>
        /// Copy-on-write over the list: no new list is allocated until the first element comes back
        /// different. Example: for a, b, c where only b changes, index 0 adds nothing, index 1
        /// creates the list, copies a and adds b', and index 2 adds c, giving a new read-only a,
        /// b', c.
        /// </summary>
        protected virtual ReadOnlyCollection<Expression> VisitExpressionList(ReadOnlyCollection<Expression> original)
        {
            List<Expression> list = null;
            for (int index = 0, count = original.Count; index < count; index++)
            {
                Expression visited = Visit(original[index]);
                if (list != null)
                    list.Add(visited);
                else if (visited != original[index])
                {
                    // The capacity is the full count because every later element is added as well.
                    list = new List<Expression>(count);
                    for (int j = 0; j < index; j++)
                    {
                        list.Add(original[j]);
                    }
                    list.Add(visited);
                }
            }
            // Returning the same reference when nothing changed is what lets every caller detect a
            // change with a plain != test.
            if (list != null)
                return list.AsReadOnly();
            return original;
        }

        /// <summary>
        /// Only the assigned value is visited; the target member is reused.
        /// </summary>
        protected virtual MemberAssignment VisitMemberAssignment(MemberAssignment assignment)
        {
            Expression expression = Visit(assignment.Expression);
            if (expression != assignment.Expression)
                return Expression.Bind(assignment.Member, expression);
            return assignment;
        }

        /// <summary>
        /// Handles nested initializers such as Prop = { X = 1 }; the inner bindings go through
        /// VisitBindingList, which can recurse into deeper nested bindings.
        /// </summary>
        protected virtual MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding binding)
        {
            IEnumerable<MemberBinding> bindings = VisitBindingList(binding.Bindings);
            if (bindings != binding.Bindings)
                return Expression.MemberBind(binding.Member, bindings);
            return binding;
        }

        /// <summary>
        /// Handles a collection initializer on a member, such as Items = { 1, 2 }; the arguments of
        /// each Add call are visited through VisitElementInitializerList.
        /// </summary>
        protected virtual MemberListBinding VisitMemberListBinding(MemberListBinding binding)
        {
            IEnumerable<ElementInit> initializers = VisitElementInitializerList(binding.Initializers);
            if (initializers != binding.Initializers)
                return Expression.ListBind(binding.Member, initializers);
            return binding;
        }

        /// <summary>
        /// Follows the same copy-on-write rule as VisitExpressionList, but a changed result is
        /// returned as a List and not wrapped read-only; callers only pass it on as an IEnumerable
        /// to the Expression factories.
        /// </summary>
        protected virtual IEnumerable<MemberBinding> VisitBindingList(ReadOnlyCollection<MemberBinding> original)
        {
            List<MemberBinding> list = null;
            for (int index = 0, count = original.Count; index < count; index++)
            {
                MemberBinding visited = VisitBinding(original[index]);
                if (list != null)
                    list.Add(visited);
                else if (visited != original[index])
                {
                    list = new List<MemberBinding>(count);
                    for (int j = 0; j < index; j++)
                    {
                        list.Add(original[j]);
                    }
                    list.Add(visited);
                }
            }
            if (list != null)
                return list;
            return original;
        }

        /// <summary>
        /// Follows the same copy-on-write rule again, visiting each element through
        /// VisitElementInitializer.
        /// </summary>
        protected virtual IEnumerable<ElementInit> VisitElementInitializerList(ReadOnlyCollection<ElementInit> original)
        {
            List<ElementInit> list = null;
            for (int index = 0, count = original.Count; index < count; index++)
            {
                ElementInit visited = VisitElementInitializer(original[index]);
                if (list != null)
                    list.Add(visited);
                else if (visited != original[index])
                {
                    list = new List<ElementInit>(count);
                    for (int j = 0; j < index; j++)
                    {
                        list.Add(original[j]);
                    }
                    list.Add(visited);
                }
            }
            if (list != null)
                return list;
            return original;
        }

        /// <summary>
        /// Only the body is visited. Passing lambda.Type and the original Parameters keeps the
        /// exact delegate type and parameter objects.
        /// </summary>
        protected virtual Expression VisitLambda(LambdaExpression lambda)
        {
            Expression body = Visit(lambda.Body);
            if (body != lambda.Body)
                return Expression.Lambda(lambda.Type, body, lambda.Parameters);
            return lambda;
        }

        /// <summary>
        /// When nex.Members is set, as for anonymous type constructions, the rebuild passes it on
        /// so that the mapping from arguments to members survives; the other overload would leave
        /// it out.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
        protected virtual NewExpression VisitNew(NewExpression nex)
        {
            IEnumerable<Expression> arguments = VisitExpressionList(nex.Arguments);
            if (arguments != nex.Arguments)
            {
                if (nex.Members != null)
                    return Expression.New(nex.Constructor, arguments, nex.Members);
                return Expression.New(nex.Constructor, arguments);
            }
            return nex;
        }

        /// <summary>
        /// Calls VisitNew directly rather than Visit because Expression.MemberInit needs a
        /// NewExpression; an override of VisitNew therefore affects both plain new expressions and
        /// those inside initializers.
        /// </summary>
        protected virtual Expression VisitMemberInit(MemberInitExpression init)
        {
            NewExpression newExpression = VisitNew(init.NewExpression);
            IEnumerable<MemberBinding> bindings = VisitBindingList(init.Bindings);
            if ((newExpression != init.NewExpression) || (bindings != init.Bindings))
                return Expression.MemberInit(newExpression, bindings);
            return init;
        }

        /// <summary>
        /// Has the same shape as VisitMemberInit, with element initializers in place of member
        /// bindings.
        /// </summary>
        protected virtual Expression VisitListInit(ListInitExpression init)
        {
            NewExpression newExpression = VisitNew(init.NewExpression);
            IEnumerable<ElementInit> initializers = VisitElementInitializerList(init.Initializers);
            if ((newExpression != init.NewExpression) || (initializers != init.Initializers))
                return Expression.ListInit(newExpression, initializers);
            return init;
        }

        /// <summary>
        /// For NewArrayInit the list holds the elements, and for NewArrayBounds it holds the
        /// dimension lengths; both rebuild from the array type's element type, so int[] gives int.
        /// </summary>
        protected virtual Expression VisitNewArray(NewArrayExpression na)
        {
            IEnumerable<Expression> expressions = VisitExpressionList(na.Expressions);
            if (expressions != na.Expressions)
            {
                if (na.NodeType == ExpressionType.NewArrayInit)
                    return Expression.NewArrayInit(na.Type.GetElementType(), expressions);
                return Expression.NewArrayBounds(na.Type.GetElementType(), expressions);
            }
            return na;
        }

        /// <summary>
        /// Visits the arguments before the invoked expression, the reverse of VisitMethodCall's
        /// order, so an override that records visit order sees the arguments first.
        /// </summary>
        protected virtual Expression VisitInvocation(InvocationExpression iv)
        {
            IEnumerable<Expression> arguments = VisitExpressionList(iv.Arguments);
            Expression expression = Visit(iv.Expression);
            if ((arguments != iv.Arguments) || (expression != iv.Expression))
                return Expression.Invoke(expression, arguments);
            return iv;
        }
    }
}
