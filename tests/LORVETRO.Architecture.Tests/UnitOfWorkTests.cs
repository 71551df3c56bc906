/*
 * Checks the unit-of-work lifecycle on the shared Db wiring. It covers commit, explicit and
 * implicit rollback, flush, the stateless unit, schema rebuild versus update, and the session
 * provider's one-session rule. Count opens its own short unit, so it sees only what earlier units
 * committed.
 */
using System;
using System.Linq;
using LORVETRO.Architecture.NHibernate.Persistence;
using LORVETRO.Architecture.NHibernate.SessionManagement;
using Xunit;

namespace LORVETRO.Architecture.Tests
{
    public class UnitOfWorkTests
    {
        static long Count()
        {
            using (Db.Work.Start())
                return Db.Novels.GetCount();
        }

        [Fact]
        public void AUnitOfWorkCommitsRollsBackFlushesAndRollsBackWhenDisposedUncommitted()
        {
            Db.Seed();
            using (var work = Db.Work.Start())
            {
                Assert.True(work.IsStarted());
                Db.Novels.Save(new Novel { Title = "Emma" });
                work.Commit();
                // Commit ends the unit, so IsStarted turns false before the unit is disposed.
                Assert.False(work.IsStarted());
            }
            Assert.Equal(4, Count());

            using (var work = Db.Work.Start())
            {
                Db.Novels.Save(new Novel { Title = "Persuasion" });
                work.Rollback();
            }
            // Disposing without Commit rolls back as well, so neither Persuasion nor Sanditon is
            // counted and the total stays 4.
            using (Db.Work.Start())
                Db.Novels.Save(new Novel { Title = "Sanditon" });
            Assert.Equal(4, Count());

            using (var work = Db.Work.Start())
            {
                Db.Novels.GetAll().First().Pages = 1;
                // Changing a loaded entity marks the session dirty; Flush writes the change out
                // and clears the flag.
                Assert.True(Db.Sessions.GetSession().IsDirty());
                work.Flush();
                Assert.False(Db.Sessions.GetSession().IsDirty());
            }
        }

        [Fact]
        public void AStatelessUnitOfWorkBulkInsertsAndRefusesToFlush()
        {
            Db.Seed();
            using (var work = Db.StatelessWork.Start())
            {
                Assert.True(work.IsStarted());
                Db.Novels.BulkSave(new[] { "Emma", "Persuasion", "Sanditon" }.Select(t => new Novel { Title = t }));
                // The stateless unit refuses Flush with NotSupportedException, yet Commit still
                // stores the three bulk-saved rows: 3 + 3 = 6.
                Assert.Throws<NotSupportedException>(() => work.Flush());
                work.Commit();
            }
            Assert.Equal(6, Count());
        }

        [Fact]
        public void TheSchemaIsBuiltAfreshOrUpdatedKeepingTheData()
        {
            var persistence = new PersistenceService(Db.Configurator);
            Db.Seed();
            // UpdatePersistence keeps the seeded rows, while BuildPersistence recreates the schema
            // and leaves it empty.
            persistence.UpdatePersistence();
            Assert.Equal(3, Count());
            persistence.BuildPersistence();
            Assert.Equal(0, Count());
        }

        [Fact]
        public void TheSessionProviderRefusesASecondSessionAndReportsNone()
        {
            Assert.False(Db.Sessions.HasSession());
            // Outside a unit, GetSession throws instead of opening a session. Inside one, starting
            // a second unit throws, and disposing the unit releases the session.
            Assert.Throws<SessionProviderException>(() => Db.Sessions.GetSession());
            using (Db.Work.Start())
            {
                Assert.True(Db.Sessions.HasSession());
                Assert.Throws<SessionProviderException>(() => Db.Work.Start());
            }
            Assert.False(Db.Sessions.HasSession());
        }
    }
}
