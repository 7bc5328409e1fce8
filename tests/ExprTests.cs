/*
 * Checks the text that a condition composed through Expr renders, with each operator shown as a
 * nested call.
 */
using Xunit;

namespace Obrotro.GroupPolicy.Utilities.Tests
{
    public class ExprTests
    {
        [Fact]
        public void ComposedConditionGivesItsText()
        {
            FABoolean condition = Expr.Or(
                Expr.And(Expr.Equal(Expr.Concat(Expr.ByteArrayVar("Domain"), "\\"), "CORP\\"),
                    Expr.NotEqual(Expr.ByteArrayVar("Flags"), 0)),
                Expr.IsIpInRange(Expr.StringVar("ClientIP"), new byte[] {1, 2, 3}, Expr.RegistryValue("End")));

            // NotEqual renders as Not wrapping Equal, the byte array appears in brackets, and a
            // registry value renders as $name.value. The byte-array variables appear through their
            // conversion text, which comes from Expr itself.
            Assert.Equal(
                "Or( And( Equal( " + Expr.ByteArrayToString(Expr.ByteArrayVar("Domain")) + " + \"\\\", \"CORP\\\" ), " +
                "Not( Equal( " + Expr.ByteArrayToInt(Expr.ByteArrayVar("Flags")) + ", 0 ) ) ), " +
                "Obrotro.Policy.Templates:IsIpInRange( ClientIP, [AQID], $End.value ) )",
                condition.ToString());
        }
    }
}
