/*
 * Checks two things through static entry points. SaveToCache keeps GlobalInfo.g_bIsInitFundsPwd in
 * step with a bank-info reply. XmlData reads page totals and nested row lists. The class shares
 * the GlobalInfo xUnit collection with the other test classes because it writes the static flag
 * and restores it afterwards.
 */
using System.Data;
using ToolsLibrary;
using Xunit;

namespace BizComm.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, which keeps their changes to
    /// GlobalInfo statics from overlapping.
    /// </summary>
    [Collection("GlobalInfo")]
    public class CacheAndXmlTests
    {
        /// <summary>
        /// Builds a 30001 message whose content holds the one name/value pair given, or nothing
        /// when no pair is passed.
        /// </summary>
        private static bool Save(params string[] pair)
        {
            MyDictionary<string, object> content = new MyDictionary<string, object>();
            if (pair.Length == 2)
            {
                content.Add(pair[0], pair[1]);
            }
            MessageStruct msg = new MessageStruct();
            msg.MsgId = 30001;
            msg.Content = content;
            return SaveCache.Instance().SaveToCache(msg);
        }

        [Fact]
        public void FundsPasswordFlagFollowsReply()
        {
            bool before = GlobalInfo.g_bIsInitFundsPwd;
            try
            {
                Assert.True(Save("IsInitFundsPWD", "Y"));
                Assert.True(GlobalInfo.g_bIsInitFundsPwd);
                // A reply without the field returns false and leaves the flag as the previous save
                // set it.
                Assert.False(Save());
                Assert.True(GlobalInfo.g_bIsInitFundsPwd);
                Assert.True(Save("IsInitFundsPWD", "N"));
                Assert.False(GlobalInfo.g_bIsInitFundsPwd);
            }
            finally
            {
                GlobalInfo.g_bIsInitFundsPwd = before;
            }
        }

        [Fact]
        public void PageInfoReadsTotal()
        {
            Assert.Equal(25, new XmlData("<R><TOTAL>25</TOTAL></R>").GetPageInfo("R/TOTAL").m_lTotalNum);
            // A total that is not a number gives 0 rather than throwing.
            Assert.Equal(0, new XmlData("<R><TOTAL>many</TOTAL></R>").GetPageInfo("R/TOTAL").m_lTotalNum);
        }

        [Fact]
        public void RowHoldingListBecomesNestedTable()
        {
            // Each ROW holds a SUB element whose ITEM children are rows themselves, so SUB must
            // come back as a DataTable inside the outer cell.
            XmlData xml = new XmlData("<R><L><ROW><A>1</A><SUB><ITEM><X>a</X></ITEM><ITEM><X>b</X></ITEM></SUB></ROW>"
                + "<ROW><A>2</A><SUB><ITEM><X>c</X></ITEM></SUB></ROW></L></R>");
            DataTable table = xml.GetNodes_Table("R/L");
            Assert.Equal("1", table.Rows[0]["A"]);
            DataTable nested = Assert.IsType<DataTable>(table.Rows[0]["SUB"]);
            Assert.Equal(2, nested.Rows.Count);
            Assert.Equal("b", nested.Rows[1]["X"]);
            nested = Assert.IsType<DataTable>(table.Rows[1]["SUB"]);
            Assert.Equal("c", nested.Rows[0]["X"]);
        }
    }
}
