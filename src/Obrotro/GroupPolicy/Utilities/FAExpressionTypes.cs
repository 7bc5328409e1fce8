/*
 * Wraps a piece of expression text built by Expr in a typed object. Each derived class stores its
 * text in Value, and ToString returns it, so a wrapper can be concatenated straight into a larger
 * expression. The constructors of the four derived types are internal, so outside code gets
 * instances through Expr or the implicit conversions. Those conversions turn bool, int, byte[] and
 * string values into literals and turn a byte-array expression into an integer or string
 * conversion call.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.GroupPolicy.Utilities
{
    public class FAType
    {
        public string Value { get; protected set; }
        public override string ToString()
        {
            return Value;
        }
    }

    public class FABoolean : FAType
    {
        internal FABoolean(string value)
        {
            Value = value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FABoolean(bool b)
        {
            return new FABoolean(b ? "true" : "false");
        }
    }

    public class FAInteger : FAType
    {
        internal FAInteger(string value)
        {
            Value = value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FAInteger(int i)
        {
            return Expr.LiteralInteger(i);
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FAInteger(FAByteArray array)
        {
            return Expr.ByteArrayToInt(array);
        }
    }

    public class FAByteArray : FAType
    {
        internal FAByteArray(string value)
        {
            Value = value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FAByteArray(byte[] array)
        {
            return Expr.LiteralByteArray(array);
        }
    }

    public class FAString : FAType
    {
        internal FAString(string value)
        {
            Value = value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FAString(string str)
        {
            return Expr.LiteralString(str);
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator FAString(FAByteArray array)
        {
            return Expr.ByteArrayToString(array);
        }
    }
}
