/*
 * Checks NumExtenso's Portuguese spelling of whole numbers and euro amounts against expected
 * texts, one InlineData row per case.
 */
using Xunit;

namespace VELTADEX.UTL.Tests
{
    public class NumExtensoTests
    {
        [Theory]
        [InlineData(0u, "Zero")]
        [InlineData(21u, "Vinte e um")]
        [InlineData(100u, "Cem")]
        [InlineData(101u, "Cento e um")]
        [InlineData(2050u, "Dois mil e cinquenta")]
        [InlineData(12345u, "Doze mil, trezentos e quarenta e cinco")]
        [InlineData(1234567u, "Um milhão, duzentos e trinta e quatro mil, quinhentos e sessenta e sete")]
        [InlineData(1050123u, "Um milhão, cinquenta mil, cento e vinte e três")]
        [InlineData(1000000u, "Um milhão")]
        [InlineData(1000001u, "Um milhão, um")]
        [InlineData(2000000u, null)]
        public void SpellsNumbers(uint numero, string texto)
        {
            // For 2000000 the expected text is null, so GetValor must give null there instead of a
            // spelling.
            Assert.Equal(texto, NumExtenso.GetValor(numero));
        }

        [Theory]
        [InlineData("1.01", "Um euro e um cêntimo")]
        [InlineData("12.345", "Doze euros e trinta e quatro cêntimos")]
        [InlineData("0.50", "cinquenta cêntimos")]
        [InlineData("0", "Zero euros")]
        [InlineData("-3.50", "Três euros e cinquenta cêntimos")]
        [InlineData("2000000.10", null)]
        public void SpellsEuroAmounts(string valor, string texto)
        {
            // The invariant culture makes "12.345" parse the same on any machine; its expected
            // thirty-four cents shows the third decimal is cut, not rounded, and -3.50 is spelled
            // without a sign.
            Assert.Equal(texto, NumExtenso.GetValorMonetario(decimal.Parse(valor, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
