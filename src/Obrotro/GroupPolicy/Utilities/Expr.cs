/*
 * Builds the text of expressions in a textual expression language out of typed wrappers. Each
 * method joins its operands' text into a function-call or literal form and returns a new
 * FABoolean, FAInteger, FAByteArray or FAString. C# overload resolution therefore checks the
 * operand kinds, while the result stays a plain string. Operands become text through ToString,
 * which returns their Value, so nested calls simply nest their text. The implicit conversions on
 * the wrapper types let callers pass bool, int, string and byte[] values directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Obrotro.GroupPolicy.Utilities
{
    public static class Expr
    {
        #region Boolean

        /// <summary>
        /// Emits a qualified function call with spaces inside the parentheses; for example,
        /// LiteralString("a*") and StringVar("s") give WildcardMatch( "a*", s ) after the
        /// qualifying prefix.
        /// </summary>
        public static FABoolean WildcardMatch(FAString pattern, FAString str)
        {
            return new FABoolean("Obrotro.Policy.Templates:WildcardMatch( " + pattern + ", " + str + " )");
        }

        /// <summary>
        /// caseSensitive can be a C# bool through the implicit conversion, and it then appears in
        /// the text as true or false.
        /// </summary>
        public static FABoolean IsStringInMultistring(FAByteArray multistring, FAString pattern, FABoolean caseSensitive)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsStringInMultiString( " + multistring + ", " + pattern + ", " + caseSensitive + " )");
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Ip")]
        public static FABoolean IsIpInRange(FAString ip, FAByteArray start, FAByteArray end)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsIpInRange( " + ip + ", " + start + ", " + end + " )");
        }

        public static FABoolean CheckOUMembership(FAString dn)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckOUMembership( " + dn + " )");
        }

        public static FABoolean CheckSidMembership(FAByteArray sid)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckSidMembership( " + sid + " )");
        }

        /// <summary>
        /// Takes no operands, so the text is a fixed call with empty parentheses.
        /// </summary>
        public static FAInteger CurrentSession()
        {
            return new FAInteger("Obrotro.Policy.Templates:CurrentSession()");
        }

        public static FAInteger CseVersion()
        {
            return new FAInteger("Obrotro.Policy.Templates:CseVersion()");
        }

        /// <summary>
        /// name is a raw string rather than an FAString, so it is inserted unquoted: the name Foo
        /// gives $Foo.isValid here and $Foo.value in RegistryValue.
        /// </summary>
        public static FABoolean RegistryValueExists(string name)
        {
            return new FABoolean("$" + name + ".isValid");
        }

        public static FAByteArray RegistryValue(string name)
        {
            return new FAByteArray("$" + name + ".value");
        }

        #endregion

        #region Convert

        /// <summary>
        /// The conversion calls use a different qualifier and no spaces inside the parentheses,
        /// unlike the calls above.
        /// </summary>
        public static FAString IntToString(FAInteger integer)
        {
            return new FAString("FullArmor.GroupPolicyFramework.FunctionTypes:IntToString(" + integer + ")");
        }

        public static FAString ByteArrayToString(FAByteArray byteArray)
        {
            return new FAString("FullArmor.GroupPolicyFramework.FunctionTypes:ByteArrayToString(" + byteArray + ")");
        }

        public static FAInteger ByteArrayToInt(FAByteArray byteArray)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:ByteArrayToInt(" + byteArray + ")");
        }

        public static FAByteArray StringToByteArray(FAString s)
        {
            return new FAByteArray("FullArmor.GroupPolicyFramework.FunctionTypes:StringToByteArray(" + s + ")");
        }

        #endregion

        #region Funcs
        public static FAInteger Length(FAString s)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:Length(" + s + ")");
        }

        public static FAInteger BitAnd(FAInteger left, FAInteger right)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:BitAnd(" + left + ", " + right + ")");
        }
        #endregion

        #region Eq Ops

        /// <summary>
        /// Both Equal overloads emit the same text; they differ only in which operand kinds
        /// compile.
        /// </summary>
        public static FABoolean Equal(FAString lhs, FAString rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        public static FABoolean Equal(FAInteger lhs, FAInteger rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        /// <summary>
        /// Has no function of its own in the text: a and b give Not( Equal( a, b ) ).
        /// </summary>
        public static FABoolean NotEqual(FAInteger lhs, FAInteger rhs)
        {
            return Expr.Not(Expr.Equal(lhs, rhs));
        }

        public static FABoolean GreaterThan(FAInteger lhs, FAInteger rhs)
        {
            return new FABoolean("GreaterThan( " + lhs + ", " + rhs + " )");
        }
        #endregion

        #region Boolean Ops
        /// <summary>
        /// Takes any number of operands, so x, y and z give And( x, y, z ); with no operands,
        /// String.Join yields an empty string and the text is And(  ).
        /// </summary>
        public static FABoolean And(params FABoolean[] operands)
        {
            return new FABoolean("And( " + String.Join(", ", operands.Select(o => o.Value).ToArray()) + " )");
        }

        public static FABoolean Or(params FABoolean[] operands)
        {
            return new FABoolean("Or( " + String.Join(", ", operands.Select(o => o.Value).ToArray()) + " )");
        }

        public static FABoolean Not(FABoolean expression)
        {
            return new FABoolean("Not( " + expression + " )");
        }

        #endregion

        #region String Ops
        /// <summary>
        /// Joins the operands with " + " and adds no wrapping call, so a and b give a + b; one
        /// operand gives that operand alone, and none gives an empty string.
        /// </summary>
        public static FAString Concat(params FAString[] operands)
        {
            return new FAString(String.Join(" + ", operands.Select(o => o.Value).ToArray()));
        }
        #endregion

        #region Literals

        /// <summary>
        /// Wraps the text in double quotes, so abc becomes "abc"; StringVar inserts a name unquoted
        /// instead.
        /// </summary>
        public static FAString LiteralString(string str)
        {
            return new FAString('"' + str + '"');
        }

        public static FAString StringVar(string name)
        {
            return new FAString(name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "integer")]
        public static FAInteger LiteralInteger(int integer)
        {
            return new FAInteger(integer.ToString(CultureInfo.InvariantCulture));
        }

        public static FAInteger IntegerVar(string name)
        {
            return new FAInteger(name);
        }

        /// <summary>
        /// Writes the bytes as Base64 inside square brackets; for example, the bytes 1, 2, 3 give
        /// [AQID].
        /// </summary>
        public static FAByteArray LiteralByteArray(byte[] array)
        {
            return new FAByteArray("[" + Convert.ToBase64String(array) + "]");
        }

        public static FAByteArray ByteArrayVar(string name)
        {
            return new FAByteArray(name);
        }

        #endregion
    }
}
