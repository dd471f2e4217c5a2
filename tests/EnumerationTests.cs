/*
 * Tests the Enumeration base class through two small subclasses. Cor wraps the static lookups
 * FromValue, FromDisplayName and GetAll, and Forma repeats Cor.Azul's value 1 and name under
 * another type. The cases cover lookup by value and by name, exceptions for unknown keys, equality
 * and ordering operators with null operands, and implicit conversion to int and string. Test
 * parallelization is off for the whole assembly, so every test class here runs one test at a time,
 * which the tests sharing WorkingThreadMonitor and the DebugMode setting depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELTADEX.UTL.Tests
{
    public class Cor : Enumeration
    {
        public static readonly Cor Azul = new Cor(1, "Azul");
        public static readonly Cor Verde = new Cor(2, "Verde");

        private Cor(int value, string name) : base(value, name) { }

        public static Cor De(long value) => FromValue<Cor>(value);
        public static Cor DeNome(string name) => FromDisplayName<Cor>(name);
        public static IEnumerable<Cor> Todas() => GetAll<Cor>();
    }

    public class Forma : Enumeration
    {
        public static readonly Forma Circulo = new Forma(1, "Azul");

        private Forma(int value, string name) : base(value, name) { }
    }

    public class EnumerationTests
    {
        [Fact]
        public void LooksUpInstancesFromTheSubclass()
        {
            Assert.Equal(new[] { Cor.Azul, Cor.Verde }, Cor.Todas());
            Assert.Same(Cor.Verde, Cor.De(2));
            Assert.Same(Cor.Azul, Cor.DeNome("aZUL"));
            Assert.Equal("Verde", Cor.Verde.ToString());
        }

        [Fact]
        public void UnknownValueOrNameThrows()
        {
            Assert.Throws<ApplicationException>(() => Cor.De(3));
            Assert.Throws<ApplicationException>(() => Cor.DeNome("Roxo"));
        }

        [Fact]
        public void EqualityNeedsTheSameTypeAndValue()
        {
            Assert.True(Cor.Azul == Cor.De(1));
            // Value and name match, so this false comes only from the differing runtime type.
            Assert.False(Cor.Azul.Equals(Forma.Circulo));
            Assert.True(Cor.Azul != null);
            Assert.True((Cor)null == null);
        }

        [Fact]
        public void OrdersByValueWithNullFirst()
        {
            Assert.True(Cor.Azul < Cor.Verde && Cor.Verde > Cor.Azul);
            Assert.True(Cor.Azul <= Cor.De(1) && Cor.Azul >= Cor.De(1));
            Assert.True(null < Cor.Azul && null <= Cor.Azul && !(null > Cor.Azul) && !(null >= Cor.Azul));
            // Null sorts below every instance, so an instance is never less than null.
            Assert.False(Cor.Azul < null);
            Assert.Equal(new[] { Cor.Azul, Cor.Verde }, new[] { Cor.Verde, Cor.Azul }.OrderBy(c => c));
        }

        [Fact]
        public void ConvertsToIntAndString()
        {
            int valor = Cor.Verde;
            string nome = Cor.Verde;
            Assert.Equal(2, valor);
            Assert.Equal("Verde", nome);
            // A null instance converts to 0 and to the empty string instead of throwing.
            Assert.Equal(0, (int)(Cor)null);
            Assert.Equal(string.Empty, (string)(Cor)null);
        }
    }
}
