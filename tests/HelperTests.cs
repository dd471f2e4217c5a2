/*
 * Tests helpers from VELTADEX.UTL.Helper and Result. It covers PredicateBuilder expressions
 * applied to an IQueryable and the count kept by WorkingThreadMonitor. It also checks how Result
 * picks its message from an exception chain, including Entity Framework's DbUpdateException
 * wrapping an UpdateException.
 */
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using VELTADEX.UTL.Helper;
using Xunit;

namespace VELTADEX.UTL.Tests
{
    public class HelperTests
    {
        [Fact]
        public void PredicatesComposeOnAQueryable()
        {
            var numeros = Enumerable.Range(1, 10).AsQueryable();
            // Starting from False makes Or the only way in: over 1..10, n < 3 admits 1 and 2 and n
            // > 8 admits 9 and 10.
            var extremos = PredicateBuilder.False<int>().Or(n => n < 3).Or(n => n > 8);
            // Starting from True makes And only narrow: n > 2 and even leaves 4, 6, 8 and 10.
            var paresAcimaDeDois = PredicateBuilder.True<int>().And(n => n > 2).And(n => n % 2 == 0);

            Assert.Equal(new[] { 1, 2, 9, 10 }, numeros.Where(extremos));
            Assert.Equal(new[] { 4, 6, 8, 10 }, numeros.Where(paresAcimaDeDois));
        }

        [Fact]
        public void CountsRunningWork()
        {
            // The monitor is static, so this first false needs no other test to have left work
            // counted.
            Assert.False(WorkingThreadMonitor.IsWorking());
            WorkingThreadMonitor.WorkStarted();
            WorkingThreadMonitor.WorkStarted();
            // Two starts and one end leave a count of one, so work is still reported.
            WorkingThreadMonitor.WorkEnded();
            Assert.True(WorkingThreadMonitor.IsWorking());
            WorkingThreadMonitor.WorkEnded();
            Assert.False(WorkingThreadMonitor.IsWorking());
        }

        [Fact]
        public void ResultTakesTheMessageFromTheException()
        {
            var ok = new Result(true, 42, "feito");
            Assert.True(ok.Success);
            Assert.Equal(42, ok.RelatedData);

            Assert.Equal("simples", new Result(new Exception("simples")).Message);
            var comInterna = new Result(new Exception("externa", new Exception("interna")));
            Assert.False(comInterna.Success);
            // With an inner exception, the message is the inner one, "interna", not "externa".
            Assert.Equal("interna", comInterna.Message);
        }

        [Fact]
        public void ResultFromAnUpdateFailureShowsTheInnermostMessage()
        {
            var update = new UpdateException("An error occurred while updating the entries.", new Exception("Violação da chave primária"), Enumerable.Empty<ObjectStateEntry>())
            {
                Source = "EntityFramework"
            };

            var result = new Result(new DbUpdateException("Falha ao gravar", update));

            Assert.False(result.Success);
            // Two levels below DbUpdateException, the innermost message is the one Result keeps.
            Assert.Equal("Violação da chave primária", result.Message);
        }
    }
}
