/*
 * Runs repository operations against the seeded rows Dune, Robert and Rupert. It covers typed
 * reads, each criteria operator, combined queries with paging and fetches, LINQ, saves and
 * deletes, attach modes, proxies, storage metadata, the untyped repository, free-text search and
 * the repository service. Each test seeds first and reads inside Db.Work, whose session the
 * repositories use. Titles are compared as joined strings, so the expected order comes from the
 * query's own sort or from an OrderBy in the test.
 */
using System;
using System.Linq;
using LORVETRO.Architecture.NHibernate.Repositories;
using LORVETRO.Architecture.Queries;
using LORVETRO.Architecture.Repositories;
using NHibernate;
using NHibernate.Proxy;
using Xunit;

namespace LORVETRO.Architecture.Tests
{
    public class RepositoryTests
    {
        [Fact]
        public void TypedReadsFindByIdCountMemberAndAll()
        {
            var seeded = Db.Seed();
            using (Db.Work.Start())
            {
                var novels = Db.Novels;
                Assert.Equal("Robert", novels.GetById(seeded[1].Id).Title);
                var fetched = novels.GetById(seeded[2].Id, n => n.Author);
                // The fetch argument loads Author eagerly, so it is initialized and not left as a
                // lazy proxy.
                Assert.True(NHibernateUtil.IsInitialized(fetched.Author));
                Assert.Equal(3, novels.GetCount());
                // GetNextId is expected to be one past the highest Id, which is Rupert's because
                // Rupert was saved last.
                Assert.Equal(seeded[2].Id + 1, novels.GetNextId());
                Assert.Contains(novels.GetRandom(), seeded);

                // GetByMember takes member/value pairs that must all match. A string value
                // containing % matches as a pattern, and a lone trailing member, as on the next
                // line, is fetched.
                Assert.Equal("Dune", novels.GetByMember(n => n.Pages, 100).Title);
                Assert.Equal("Rupert", novels.GetByMember(n => n.Title, "R%", n => n.Pages, 300, n => n.Author).Title);
                Assert.Equal("Robert", novels.GetByMember(n => n.Title, "R%", n => n.Pages, 200, n => n.Author.Name, "Herbert").Title);
                Assert.Equal("Robert,Rupert", Db.Titles(novels.GetAllByMember(n => n.Title, "R%").OrderBy(n => n.Title)));
                Assert.Equal("Rupert", Db.Titles(novels.GetAllByMember(n => n.Title, "R%", n => n.Pages, 300)));
                // Three pairs: Title %, Author.Name H% and Title R%. Dune drops out for having no
                // author, which leaves Robert and Rupert.
                Assert.Equal("Robert,Rupert", Db.Titles(novels.GetAllByMember(n => n.Title, "%", n => n.Author.Name, "H%", n => n.Title, "R%").OrderBy(n => n.Title)));

                Assert.Equal(3, novels.GetAll().Count);
                // Dune has no author, so only the non-null Authors are checked for being fetched.
                Assert.True(novels.GetAll(n => n.Author).Where(n => n.Author != null).All(n => NHibernateUtil.IsInitialized(n.Author)));
                // false sorts by Pages descending: 300, 200, 100.
                Assert.Equal("Rupert,Robert,Dune", Db.Titles(novels.GetAll(n => n.Pages, false)));
            }
        }

        /// <summary>
        /// Each row gives an operator, a value and the titles expected in Title order. A null value
        /// means the criterion is on Author and has no value.
        /// </summary>
        [Theory]
        [InlineData(CriteriaOperator.EqualTo, 200, "Robert")]
        [InlineData(CriteriaOperator.LessOrEqualTo, 200, "Dune,Robert")]
        [InlineData(CriteriaOperator.GreaterOrEqualTo, 200, "Robert,Rupert")]
        [InlineData(CriteriaOperator.LessThan, 200, "Dune")]
        [InlineData(CriteriaOperator.GreaterThan, 200, "Rupert")]
        [InlineData(CriteriaOperator.NotEqualTo, 200, "Dune,Rupert")]
        [InlineData(CriteriaOperator.Like, "Ru%", "Rupert")]
        [InlineData(CriteriaOperator.IsLike, "Robbard", "Robert,Rupert")]
        [InlineData(CriteriaOperator.IsNull, null, "Dune")]
        [InlineData(CriteriaOperator.IsNotNull, null, "Robert,Rupert")]
        public void EachCriteriaOperatorFindsAndCountsItsRows(CriteriaOperator criteriaOperator, object value, string titles)
        {
            Db.Seed();
            var query = new Query<Novel>();
            // IsNull and IsNotNull get no value, so they use the value-less Where overload on
            // Author.
            if (value == null)
                query.Where(n => n.Author, criteriaOperator);
            else
                query.Where(value is int ? (System.Linq.Expressions.Expression<Func<Novel, object>>)(n => n.Pages) : n => n.Title, criteriaOperator, value);
            query.Sort.By(n => n.Title);
            using (Db.Work.Start())
            {
                Assert.Equal(titles, Db.Titles(Db.Novels.FindBy(query)));
                // CountBy must agree with FindBy: the row count equals the number of expected
                // titles.
                Assert.Equal(titles.Split(',').Length, Db.Novels.CountBy(query));
            }
        }

        [Fact]
        public void AQueryCombinesASubQueryWithOrThenSortsPagesAndFetches()
        {
            Db.Seed();
            // Matches Title = Dune OR (Pages > 150 AND author Herbert), which holds for all three
            // rows.
            var query = new Query<Novel>().Where(n => n.Title, CriteriaOperator.EqualTo, "Dune")
                .AddSubQuery(new Query<Novel>().Where(n => n.Pages, CriteriaOperator.GreaterThan, 150).Where(n => n.Author.Name, CriteriaOperator.EqualTo, "Herbert"))
                .SetOperator(QueryOperator.Or).Fetch(n => n.Author);
            query.Sort.By(n => n.Title, SortOrder.Descending);
            using (Db.Work.Start())
            {
                Assert.Equal("Rupert,Robert,Dune", Db.Titles(Db.Novels.FindBy(query)));
                // Paginate(1, 1) skips the first of Rupert, Robert and Dune and takes one, which
                // gives Robert.
                var page = Db.Novels.FindBy(query.Paginate(1, 1)).Single();
                Assert.Equal("Robert", page.Title);
                Assert.True(NHibernateUtil.IsInitialized(page.Author));
                // CountBy ignores paging: it counts 3 rows, not 1.
                Assert.Equal(3, Db.Novels.CountBy(new Query<Novel>().Paginate(1, 1)));
                // A sub-query alone still filters: only Dune has fewer than 150 pages.
                Assert.Equal(1, Db.Novels.CountBy(new Query<Novel>().AddSubQuery(new Query<Novel>().Where(n => n.Pages, CriteriaOperator.LessThan, 150))));
            }
        }

        [Fact]
        public void LinqRunsOverARepository()
        {
            Db.Seed();
            using (Db.Work.Start())
                Assert.Equal(new[] { "Robert", "Rupert" }, Db.Novels.GetLinq().Where(n => n.Pages > 150).OrderBy(n => n.Title).Select(n => n.Title).ToArray());
        }

        [Fact]
        public void SaveAndEachDeleteOverloadRemoveRowsAndResetIdsWhenAsked()
        {
            // The seeded novels are saved again alongside three new ones; the count must be 6, not
            // 9.
            var seeded = Db.Seed();
            var more = new[] { new Novel { Title = "Emma" }, new Novel { Title = "Persuasion" }, new Novel { Title = "Sanditon" } };
            using (var work = Db.Work.Start())
            {
                var novels = Db.Novels;
                foreach (var novel in more.Concat(seeded))
                    novels.Save(novel);
                Assert.Equal(6, novels.GetCount());
                // Delete without an argument, and the params form, reset the Id to 0; passing
                // false keeps the Id. The assertions after the commit check each case.
                novels.Delete(more[0]);
                novels.Delete(more[1], false);
                novels.Delete(more[2]);
                novels.Delete(seeded[0], seeded[1]);
                novels.Delete(seeded.Skip(2), false);
                work.Commit();
            }
            Assert.Equal(new[] { 0L, 0 }, new[] { more[0].Id, more[2].Id });
            Assert.NotEqual(0, more[1].Id);
            Assert.Equal(0, seeded[1].Id);
            Assert.NotEqual(0, seeded[2].Id);
            // Every row is gone, whether or not its Id was reset.
            using (Db.Work.Start())
                Assert.Equal(0, Db.Novels.GetCount());
        }

        [Fact]
        public void ADetachedEntityIsReattachedInEachMode()
        {
            var seeded = Db.Seed();
            using (var work = Db.Work.Start())
            {
                // Detach returns the same instance and takes it out of the session.
                var novel = Db.Novels.GetById(seeded[0].Id);
                Assert.Same(novel, Db.Novels.Detach(novel));
                Assert.False(Db.Sessions.GetSession().Contains(novel));

                novel.Title = "Changed";
                // UpdateEntity reattaches the object and overwrites the in-memory change with the
                // row, so Title goes back to Dune.
                Assert.Same(novel, Db.Novels.Attach(novel, AttachMode.UpdateEntity));
                Assert.Equal("Dune", novel.Title);
                Assert.True(Db.Sessions.GetSession().Contains(novel));

                Db.Novels.Detach(novel);
                novel.Title = "Kept";
                // NoUpdate reattaches the object as it is, and the local title Kept stays on it.
                Db.Novels.Attach(novel, AttachMode.NoUpdate);
                Assert.True(Db.Sessions.GetSession().Contains(novel));
                Assert.Equal("Kept", novel.Title);
                work.Commit();
            }
            seeded[1].Title = "Merged";
            using (var work = Db.Work.Start())
            {
                // UpdateDatabase carries the detached object's state into the database; after the
                // commit, the next unit reads Merged.
                Assert.Equal("Merged", Db.Novels.Attach(seeded[1], AttachMode.UpdateDatabase).Title);
                work.Commit();
            }
            using (Db.Work.Start())
            {
                Assert.Equal("Merged", Db.Novels.GetById(seeded[1].Id).Title);
                // Kept never reached the row: after NoUpdate and the commit, the stored title is
                // still Dune.
                Assert.Equal("Dune", Db.Novels.GetById(seeded[0].Id).Title);
            }
        }

        [Fact]
        public void ALazyProxyIsUnproxiedToItsConcreteType()
        {
            var seeded = Db.Seed();
            using (Db.Work.Start())
            {
                // Author isn't fetched here, so it comes back as a lazy NHibernate proxy.
                var author = Db.Novels.GetById(seeded[1].Id).Author;
                Assert.IsAssignableFrom<INHibernateProxy>(author);
                var authors = Db.Repositories.GetRepository<Author>();
                // GetConcreteType sees through the proxy to Author, and UnProxy returns the loaded
                // real instance with its Name.
                Assert.Equal(typeof(Author), authors.GetConcreteType(author));
                var real = authors.UnProxy(author);
                Assert.Equal(typeof(Author), real.GetType());
                Assert.Equal("Herbert", real.Name);
            }
        }

        [Fact]
        public void MembersMapToColumnsAndBack()
        {
            using (Db.Work.Start())
            {
                var storage = Db.Novels.UnderlyingStorage;
                // A mapped member is reported as Novel.Pages, while a path into a string's Length
                // yields null.
                var info = storage.GetStorageInfo(n => n.Pages).Value;
                Assert.Equal("Novel.Pages", info.ToString());
                Assert.Null(storage.GetStorageInfo(n => n.Title.Length));
                // GetEntityInfo works by property name and includes Id; for the reference Author
                // it gives null.
                Assert.Equal("Novel.Title", storage.GetEntityInfo("Title").ToString());
                Assert.Equal("Novel.Id", storage.GetEntityInfo("Id").ToString());
                Assert.Null(storage.GetEntityInfo("Author"));
            }
        }

        [Fact]
        public void ANonGenericRepositoryWorksByRuntimeType()
        {
            var seeded = Db.Seed();
            var type = typeof(Novel);
            using (var work = Db.Work.Start())
            {
                // The untyped repository takes the entity Type on each call and returns object.
                var repository = Db.Repositories.GetRepository();
                Assert.Equal("Robert", ((Novel)repository.GetById(seeded[1].Id, type)).Title);
                // The argument order here is value first, then property name, then type.
                Assert.Equal(seeded[2].Id, ((Novel)repository.GetByMember(300, "Pages", type)).Id);
                Assert.Equal(3, repository.GetAll(type).Count);
                Assert.Contains(repository.GetRandom(type), seeded);
                repository.Save(new Novel { Title = "Emma" });
                repository.Delete(repository.GetByMember("Dune", "Title", type));
                // One novel saved and one deleted leaves 3.
                Assert.Equal(3, repository.GetCount(type));

                var author = ((Novel)repository.GetById(seeded[1].Id, type)).Author;
                Assert.Equal(typeof(Author), repository.GetConcreteType(author));
                Assert.Equal(typeof(Author), repository.UnProxy(author).GetType());
                // A property name that isn't a plain name is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => repository.GetByMember(1, "Pages = 1 or 1", type));
                work.Commit();
            }
        }

        [Fact]
        public void FreeTextSearchJoinsNestedPropertiesPagesAndOrders()
        {
            Db.Seed();
            using (Db.Work.Start())
            {
                var repository = Db.Repositories.GetRepository();
                // The arguments are search text, then ;-separated fields that may be dotted paths,
                // then two member names, a direction, an entity name, a first result and a maximum
                // count. The fourth argument names the sort member. Her matches Herbert through
                // Author.Name, so Robert and Rupert come back, sorted by Pages descending.
                var found = repository.SearchInObject("Her", "Title;Author.Name", "Title", "Pages", "desc", "Novel", 0, 10).Cast<Novel>();
                Assert.Equal("Rupert,Robert", Db.Titles(found));
                // R*t matches Robert and Rupert on Title; descending by Title with at most one
                // result leaves Rupert.
                Assert.Equal("Rupert", Db.Titles(repository.SearchInObject("R*t", "Title", "Title", "Title", "desc", "Novel", 0, 1).Cast<Novel>()));
                // ** matches all three rows; sorting by Pages ascending and skipping one leaves
                // Robert.
                Assert.Equal("Robert", Db.Titles(repository.SearchInObject("**", "Title", "Author.Name", "Pages", "asc", "Novel", 1, 1).Cast<Novel>()));
                Assert.Equal(2, repository.CountInObject("R*t", "Title;Author.Name", "Novel"));
                // An entity name with extra text is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => repository.CountInObject("R", "Title", "Novel n, Author"));
            }
        }

        [Fact]
        public void TheRepositoryServiceHandsOutTheThreeKinds()
        {
            Db.Seed();
            using (Db.Work.Start())
            {
                // The service returns the NHibernate typed repository, the form keyed by Id type
                // and the untyped repository, and all three see the same 3 rows.
                Assert.IsType<NHibernateRepository<Novel>>(Db.Repositories.GetRepository<Novel>());
                Assert.Equal(3, Db.Repositories.GetRepository<Novel, long>().GetCount());
                Assert.Equal(3, Db.Repositories.GetRepository().GetCount(typeof(Novel)));
            }
        }
    }
}
