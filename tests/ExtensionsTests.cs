/*
 * Tests extension helpers of the library: enum attribute lookups that fall back to the member
 * name, the end-of-day conversion, and the Serilog Error overload that adds the caller's class and
 * method as properties. It also covers VELTADEXKey equality, hashing and ToString, and the
 * descriptions read from DescriptionsAttribute. Estado, Cliente and Fornecedor are fixtures. One
 * enum member carries both attributes and the other none, and only Cliente has Descriptions, so
 * each lookup is tried with and without its attribute.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace VELTADEX.UTL.Tests
{
    public enum Estado
    {
        [Description("Em curso"), DatabaseValue("EC")]
        EmCurso = 'C',
        Fechado = 'F'
    }

    [Descriptions("Cliente", "Clientes")]
    public class Cliente : VELTADEXKey<int> { }

    public class Fornecedor : VELTADEXKey<int> { }

    public class ExtensionsTests
    {
        /// <summary>
        /// Keeps every emitted event in memory, so the test can inspect level, exception and
        /// properties.
        /// </summary>
        private class Captura : ILogEventSink
        {
            public List<LogEvent> Eventos = new List<LogEvent>();
            public void Emit(LogEvent logEvent) => Eventos.Add(logEvent);
        }

        [Fact]
        public void EnumAttributesFallBackToTheMemberName()
        {
            Assert.Equal("Em curso", Estado.EmCurso.GetDescription());
            Assert.Equal("EC", Estado.EmCurso.GetDatabaseValue());
            Assert.Equal("Fechado", Estado.Fechado.GetDescription());
            Assert.Equal("Fechado", Estado.Fechado.GetDatabaseValue());
            Assert.Null(Estado.Fechado.GetAttributeOfType<DescriptionAttribute>());
            Assert.Equal("C", Estado.EmCurso.AsString());
            // 1 matches no Estado member, so the description lookup throws instead of falling back
            // to a name.
            Assert.ThrowsAny<Exception>(() => ((Estado)1).GetDescription());
        }

        [Fact]
        public void ToDayEndIsTheLastSecondOfTheDay()
        {
            Assert.Equal(new DateTime(2026, 3, 5, 23, 59, 59), new DateTime(2026, 3, 5, 10, 20, 30).ToDayEnd());
        }

        [Fact]
        public void ErrorLogsTheCallersClassAndMethod()
        {
            var captura = new Captura();
            ILogger logger = new LoggerConfiguration().WriteTo.Sink(captura).CreateLogger();
            var ex = new InvalidOperationException("falhou");

            logger.Error(ex);

            var evento = Assert.Single(captura.Eventos);
            Assert.Same(ex, evento.Exception);
            Assert.Equal(LogEventLevel.Error, evento.Level);
            // Serilog renders a string property value in quotes, hence the quotes added around the
            // expected names.
            Assert.Equal("\"" + typeof(ExtensionsTests).FullName + "\"", evento.Properties["Class"].ToString());
            Assert.Equal("\"" + nameof(ErrorLogsTheCallersClassAndMethod) + "\"", evento.Properties["Method"].ToString());
        }

        [Fact]
        public void KeysAreEqualByRuntimeTypeAndID()
        {
            var cliente = new Cliente { ID = 7, Nome = "Ana" };
            // Names differ but ID 7 and the type match, so the keys are equal and their hashes
            // match.
            Assert.Equal(new Cliente { ID = 7, Nome = "Outra" }, cliente);
            Assert.Equal(new Cliente { ID = 7 }.GetHashCode(), cliente.GetHashCode());
            // NotEqual<object> lets two types be compared: ID 7 under Fornecedor differs because
            // equality needs the same runtime type.
            Assert.NotEqual<object>(new Fornecedor { ID = 7 }, cliente);
            Assert.NotEqual(new Cliente { ID = 8 }, cliente);
            Assert.Equal("Ana", cliente.ToString());
            // A string key whose ID is still null throws from GetHashCode.
            Assert.Throws<NullReferenceException>(() => new VELTADEXKey<string>().GetHashCode());
        }

        [Fact]
        public void KeyDescriptionsComeFromDescriptionsAttribute()
        {
            var cliente = new Cliente();
            Assert.Equal("Cliente", cliente.GetDescription());
            Assert.Equal("Clientes", cliente.GetListDescription());
            Assert.Equal("Cliente", VELTADEXKeyExtensions.GetDescription(cliente));
            Assert.Equal("Clientes", VELTADEXKeyExtensions.GetListDescription(cliente));
            Assert.Equal(string.Empty, new Fornecedor().GetDescription());
            Assert.Equal(string.Empty, VELTADEXKeyExtensions.GetListDescription(new Fornecedor()));
        }
    }
}
