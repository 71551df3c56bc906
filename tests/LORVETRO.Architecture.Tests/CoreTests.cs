/*
 * Tests the library's parts that need no database, plus one save. They cover entity equality,
 * conversion of ids to text and back, query building, logger selection and WinForms data binding.
 * Equality is checked both ways: transient entities compare by their DomainSignature properties
 * and persisted ones by Id. The hash must stay the same when an entity switches from one mode to
 * the other. The save test goes through Db, so it needs the database that Db configures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SortOrder = LORVETRO.Architecture.Queries.SortOrder;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Extensions;
using LORVETRO.Architecture.Logging;
using LORVETRO.Architecture.Queries;
using LORVETRO.Architecture.Utils.Log;
using LORVETRO.Architecture.Utils.Reflection;
using Xunit;

namespace LORVETRO.Architecture.Tests
{
    public class CoreTests
    {
        [Fact]
        public void EntitiesAreTheSameByDomainSignatureWhenTransientAndByIdWhenPersisted()
        {
            // Both Dunes share the signature Title, so their different Pages don't affect
            // equality; Emma has a different signature.
            var dunes = new[] { new Novel { Title = "Dune", Pages = 1 }, new Novel { Title = "Dune", Pages = 2 }, new Novel { Title = "Emma" } };
            Assert.Equal(dunes[0], dunes[1]);
            Assert.Equal(dunes[0].GetHashCode(), dunes[1].GetHashCode());
            Assert.NotEqual(dunes[0], dunes[2]);
            // An Author named Dune must not equal a Novel titled Dune, so the type counts as well
            // as the signature value.
            Assert.NotEqual((object)dunes[0], new Author { Name = "Dune" });

            // Once Ids are set, Title no longer matters: Id 7 equals Id 7 whatever the title, and
            // a transient Dune differs from a persisted one.
            var persisted = new[] { new Novel { Id = 7, Title = "Dune" }, new Novel { Id = 7, Title = "Emma" }, new Novel { Id = 8, Title = "Dune" } };
            Assert.Equal(persisted[0], persisted[1]);
            Assert.NotEqual(persisted[0], persisted[2]);
            Assert.NotEqual(dunes[0], persisted[0]);
        }

        [Fact]
        public void AnEntityKeepsItsHashAcrossSave()
        {
            // Seeding empties the tables and, on first use of Db, builds the schema.
            Db.Seed();
            var novel = new Novel { Title = "Emma" };
            // The novel enters the set while it is still transient. Contains after the save
            // succeeds only if GetHashCode stays the same once the novel has an Id.
            var set = new HashSet<Novel> { novel };
            using (var work = Db.Work.Start())
            {
                Db.Novels.Save(novel);
                work.Commit();
            }
            Assert.False(novel.IsTransient());
            Assert.Contains(novel, set);
        }

        /// <summary>
        /// Custom id type for IdParser. FromIdString strips the five-character "code:" prefix that
        /// ToIdString adds. Equals and GetHashCode are overridden so that Assert.Equal can compare
        /// the round-tripped value.
        /// </summary>
        public class CodeId : IIdParsable
        {
            public string Code;
            public string ToIdString() { return "code:" + Code; }
            public void FromIdString(string serialisedId) { Code = serialisedId.Substring(5); }
            public override bool Equals(object obj) { return obj is CodeId && ((CodeId)obj).Code == Code; }
            public override int GetHashCode() { return Code.GetHashCode(); }
        }

        /// <summary>
        /// One case per id kind: long, int, decimal, double, DateTime, string, a custom IIdParsable
        /// and a fresh Guid each run.
        /// </summary>
        public static IEnumerable<object[]> Ids()
        {
            return new object[] { 42L, 42, 4.2m, 4.2, new DateTime(2020, 5, 6, 7, 8, 9), "forty-two", new CodeId { Code = "42" }, Guid.NewGuid() }
                .Select(id => new[] { id });
        }

        [Theory, MemberData(nameof(Ids))]
        public void AnIdGoesToTextAndBack(object id)
        {
            var text = IdParser.ToString(id);
            // FromString receives the runtime type, so 42L and 42 must each come back as their own
            // type for Equal to pass.
            Assert.Equal(id, IdParser.FromString(id.GetType(), text));
            if (id is CodeId)
                Assert.Equal("code:42", text);
        }

        [Fact]
        public void AQueryDescribesCriteriaSubQueriesSortPagingAndFetches()
        {
            // The sub-query gets two criteria and keeps the default And operator.
            var sub = new Query<Novel>().Where(n => n.Pages, CriteriaOperator.GreaterThan, 5).Where(n => n.Author, CriteriaOperator.IsNull);
            var query = new Query<Novel>().Where(n => n.Author.Name, CriteriaOperator.Like, "H%")
                .AddSubQuery(sub).SetOperator(QueryOperator.Or).Fetch(n => n.Author).Paginate(10, 5)
                .Sort.By(n => n.Title).Descending().And(n => n.Pages, SortOrder.Ascending).Done();

            // Single shows the parent's Where added only one criterion; the sub-query's criteria
            // stay in SubQueries and are not merged in.
            var criterion = query.Criteria.Single();
            Assert.Equal("Author.Name", criterion.PropertyName);
            Assert.Equal("H%", criterion.Value);
            Assert.Equal(new[] { "Pages", "Author" }, query.SubQueries.Single().Criteria.Select(c => c.PropertyName));
            Assert.Equal(QueryOperator.Or, query.QueryOperator);
            Assert.Equal(QueryOperator.And, sub.QueryOperator);
            Assert.Equal("Author", query.Fetches.Single().PropertyName);
            Assert.Equal("Title Descending,Pages Ascending", string.Join(",", query.Sort.Items.Select(i => i.SortMember.GetProperty().Name + " " + i.SortOrder)));
            Assert.Equal(new int?[] { 10, 5 }, new[] { query.FirstResult, query.MaxResults });
            // RemovePagination sets FirstResult back to null.
            query.RemovePagination();
            Assert.Null(query.FirstResult);
        }

        [Fact]
        public void ACriterionWithoutValueNeedsANullOperator()
        {
            // EqualTo needs a value. Assert.Throws matches the exact type, so it must be plain
            // Exception and not a derived exception.
            Assert.Throws<Exception>(() => new Query<Novel>().Where(n => n.Title, CriteriaOperator.EqualTo));
        }

        class Logger : ILogger
        {
            public void Info(string message) { }
        }

        /// <summary>
        /// Uses TryGetValue, so unknown names return null, as ILoggerFactory allows.
        /// </summary>
        class LoggerFactory : ILoggerFactory
        {
            public readonly Dictionary<string, ILogger> Loggers = new Dictionary<string, ILogger>();
            public ILogger Build(string name)
            {
                ILogger logger;
                Loggers.TryGetValue(name, out logger);
                return logger;
            }
        }

        [Fact]
        public void LoggersComeFromTheCallersFactoryOrAreDiscarded()
        {
            var factory = new LoggerFactory();
            // LogService asks the factory by these names. A null factory or a null result falls
            // back to BlackholeLogger.
            factory.Loggers["LORVETRO.Architecture.UnitOfWork"] = new Logger();
            factory.Loggers["LORVETRO.Architecture.Repository"] = new Logger();
            var logs = new LogService(factory);
            Assert.Same(factory.Loggers["LORVETRO.Architecture.UnitOfWork"], logs.UnitOfWork);
            Assert.Same(factory.Loggers["LORVETRO.Architecture.Repository"], logs.Repository);

            Assert.IsType<BlackholeLogger>(new LogService(null).Repository);

            // Removing one name shows the fallback is per logger: UnitOfWork keeps the factory's
            // logger, and Repository gets a BlackholeLogger.
            factory.Loggers.Remove("LORVETRO.Architecture.Repository");
            logs = new LogService(factory);
            Assert.Same(factory.Loggers["LORVETRO.Architecture.UnitOfWork"], logs.UnitOfWork);
            Assert.IsType<BlackholeLogger>(logs.Repository);
        }

        [Fact]
        public void AControlPropertyIsBoundToAnEntityPropertyReplacingTheEarlierBinding()
        {
            var novel = new Novel { Title = "Dune", Pages = 412 };
            using (var form = new Form())
            {
                var box = new TextBox();
                form.Controls.Add(box);
                form.Show();
                novel.DataBind(box, b => b.Text, n => n.Title);
                Assert.Equal("Dune", box.Text);

                // Rebinding Text to Pages replaces the earlier binding. Only this binding remains,
                // and the int is shown as "412".
                var binding = novel.DataBind(box, b => b.Text, n => n.Pages);
                Assert.Same(binding, box.DataBindings.Cast<Binding>().Single());
                Assert.Equal("412", box.Text);
            }
        }
    }
}
