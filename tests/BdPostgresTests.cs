/*
 * Checks two rules of BdPostgres against a reset database with ana's settings: repeated
 * mail-server lookups do not pile up open server sessions, and a query run through ask still lets
 * maxId run afterwards on the same connection.
 */
using System;
using Xunit;

namespace GarsaNix.Tests
{
    /// <summary>The data layer's own rules.</summary>
    public class BdPostgresTests
    {
        public BdPostgresTests()
        {
            Boxes.Watch();
            Db.Reset();
            Settings.Store("ana");
            Db.MailUsers();
        }

        /// <summary>
        /// Counts the server sessions open on the ipbox database, so a test can compare before and
        /// after.
        /// </summary>
        static long Connections()
        {
            return (long)Db.Query(Db.DbDoc, "select count(*) from pg_stat_activity where datname = 'ipbox'").Rows[0][0];
        }

        [Fact]
        public void Mail_server_lookups_leave_no_connection_open()
        {
            BdPostgres bd = new BdPostgres();
            long before = Connections();
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal("Ana Silva", bd.getNameByUserInIPBox("ana"));
                Assert.Equal("ana", bd.getUidByMailInIPBox("ana@example.org"));
            }

            // One extra session is tolerated: before 3 and after 4 passes, after 5 fails.
            Assert.True(Connections() <= before + 1);
        }

        [Fact]
        public void A_query_through_ask_leaves_the_connection_free_for_the_next()
        {
            BdPostgres bd = new BdPostgres();
            bd.connect();
            Assert.Equal(2, bd.ask("select cal_id, cal_name from webcal_entry"));

            // Runs on the connection ask just used, so it fails if ask left it busy.
            Assert.Equal(0, bd.maxId("select max(cal_id) from webcal_entry"));
            bd.disconect();
        }
    }
}
