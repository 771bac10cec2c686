/*
 * Checks Bm25Index ranking over short work descriptions, its optional document filter, and that a
 * query no document covers enough returns no hits.
 */
using System.Linq;
using PECore;
using Xunit;

namespace ProjectEstimator.Tests.PECore
{
    public class Bm25IndexTests
    {
        [Fact]
        public void MainWordOfTheNoteRanksFirst()
        {
            var index = new Bm25Index(new[]
            {
                "Кофраж на стени",
                "Доставка и полагане на бетон В25 в стени",
                "Бетон В25 за фундаменти",
                "Боядисване на стени с латекс",
            });

            var hits = index.Search("бетон стени", 10);
            // Document 1 is the only one with both words, and it writes "Бетон" capitalised while
            // the query does not.
            Assert.Equal(1, hits[0].Document);
            Assert.DoesNotContain(hits, h => h.Document == 3);

            // The predicate gets document indexes; leaving out 1 puts document 2, which has бетон,
            // first.
            var filtered = index.Search("бетон стени", 10, d => d != 1);
            Assert.Equal(2, filtered[0].Document);
        }

        [Fact]
        public void NoteCoveredOnlyAQuarterByEachDocumentFindsNothing()
        {
            var index = new Bm25Index(new[] { "Бетон", "Тухли", "Мазилка", "Плочки" });

            // Each document holds one of the four query words, a quarter of the query, and none of
            // them is returned.
            Assert.Empty(index.Search("бетон тухли мазилка плочки", 10));
        }
    }
}
